using Foundation.Common.Data;
using System.Collections.Generic;

namespace Foundation.Sdk
{
    /// <summary>
    /// `<see cref="IProductInstance"/>` interface represents a light weight app that is 
    /// fully itself inclusive resources like theme, sets of components, copyright renewable and stuff.
    /// </summary>
    public interface IProductInstance : IStaticProductInfo
    {
        /// <summary>
        /// Full image name.
        /// </summary>
        string FullImageName
        {
            get;
        }

        /// <summary>
        /// Gets the product (display) name.
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Other canonical names used to identify same product (warning: it is case sesitive).
        /// </summary>
        ICollection<string> AlternativeCanonicalNames { get;  }

        /// <summary>
        /// The brand pure image file name.
        /// </summary>
        string Brand
        {
            // ProductInstanceFeatureConditionResolver compares BrandFeatureCondition against this
            // value exactly.
            get;
        }

        /// <summary>
        /// The binaries and UI version of the image file. 
        /// ! Keeping and releasing this version plays an important role
        /// for future application data forward compatibility and successful automatic upgrade.
        /// </summary>
        System.Version Version
        {
            get;
        }

        /// <summary>
        /// The last part of the image version interpretted as the resonse for network communication,
        /// e.g. it has to be the test/prod server answer to all requested commands.
        /// </summary>
        int Release
        {
            get;
        }

        /// <summary>
        /// `<see cref="PackageId"/>` property determines identity of installation that is used for
        /// product versioning.
        /// </summary>
        /// <remarks>
        /// `<see cref="PackageId"/>` is `<c>`version-brand-(release-)channel`</c>` where
        /// 
        /// `<list type="bullet">
        ///     <item>
        ///         <term>
        ///             `<c>`version`</c>`
        ///         </term>
        ///         <description>
        ///             The binaries and UI version of the image file.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <term>
        ///             `<c>`brand`</c>`
        ///         </term>
        ///         <description>
        ///             The brand fixed name.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <term>
        ///             `<c>`release`</c>`
        ///         </term>
        ///         <description>
        ///             The last part of the image version.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <term>
        ///             `<c>`channel`</c>`
        ///         </term>
        ///         <description>
        ///             External factor appended to the brand if specified.
        ///         </description>
        ///     </item>
        /// </list>
        /// `
        /// </remarks>
        string PackageId
        {
            get;
        }

        /// <summary>
        /// Gets the channel identifier.
        /// </summary>
        /// <remarks>
        /// See `Channel` entity.
        /// </remarks>
        IValueProvider<string> Channel
        {
            // ChannelFeatureCondition is resolved against the current Value of this provider.
            get;
        }

        /// <summary>
        /// Service discovery channel
        /// </summary>
        IValueProvider<string> ServiceDiscoveryChannel
        {
            get;
        }

        /// <summary>
        /// Tag string in install URL
        /// </summary>
        IValueProvider<string> Tag
        {
            get;
        }
        
        /// <summary>
        /// Device hash
        /// </summary>
        IValueProvider<string> DeviceHash
        {
            get;
        }
    }
}
