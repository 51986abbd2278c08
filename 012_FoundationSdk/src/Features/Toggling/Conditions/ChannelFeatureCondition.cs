using Foundation.Annotations;
using Foundation.Common;
using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="ChannelFeatureCondition"/>` determines `<see cref="Feature"/>` state by channel.
    /// </summary>
    public sealed class ChannelFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="ChannelFeatureCondition"/>` class.
        /// </summary>
        /// <param name="channel">
        /// The channel that determines `<see cref="Feature"/>` state.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="channel"/>` is null reference.
        /// </exception>
        public ChannelFeatureCondition([NotNull] string channel)
        {
            // Rejects both null and an empty string, not only null.
            Check.NotEmpty(channel, nameof(channel));

            Channel = channel;
        }


        /// <summary>
        /// Gets the channel that determines `<see cref="Feature"/>` state.
        /// </summary>
        public string Channel { get; }
    }
}
