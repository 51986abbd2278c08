using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Foundation.Annotations; 

/// <summary>
/// Designate a method to be called before instance constructors run.  We're using this internally, because some libraries can't
/// be startup before the the process has fully stabilized.  We'll call these methods immediately after starting the service.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
[Conditional("DEBUG")]
[UsedImplicitly]
internal sealed class InstanceInitializerAttribute : Attribute
{
}
