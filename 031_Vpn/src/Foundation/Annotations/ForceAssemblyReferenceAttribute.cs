using System;
using JetBrains.Annotations;

namespace Foundation.Annotations; 

/// <summary>
/// Force assembly reference to be emitted for the target framework.  ReSharper requires these 
/// attributes to be defined in order to support the reference.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
[UsedImplicitly]
internal sealed class ForceAssemblyReferenceAttribute : Attribute
{
    /// <summary>
    /// Stores the type so the attribute keeps a typeof reference to it; the empty delegate only
    /// reads ForcedType back.
    /// </summary>
    public ForceAssemblyReferenceAttribute(Type forcedType)
    {
        ForcedType = forcedType;
        
        ((Action<Type>) (_ => {})).Invoke(ForcedType);
    }

    public Type ForcedType { get; }
}
