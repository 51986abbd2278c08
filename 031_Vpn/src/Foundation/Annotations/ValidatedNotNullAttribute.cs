using System;
using JetBrains.Annotations;

namespace Foundation.Annotations; 

/// <summary>
/// Indicate that the passed value is not null by means other than a value check.  Normally
/// the compiler cannot determine that a value has been checked if done by means of an assignment
/// or by raising an exception using a throw expression.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
[UsedImplicitly]
[PublicAPI]
internal sealed class ValidatedNotNullAttribute : Attribute
{
}
