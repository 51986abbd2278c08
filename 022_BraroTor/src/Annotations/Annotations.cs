#pragma warning disable 1591
#pragma warning disable 618
namespace BraroTor.Annotations
{
  using System;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;

  /// <summary>
  /// Partial mirror of ReSharper's RazorImportNamespace
  /// </summary>
  [Conditional ("JETBRAINS_ANNOTATIONS")]
  [AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute
  {
    /// <summary>
    /// Because of the Conditional attribute, uses of this attribute are kept in compiled metadata
    /// only when JETBRAINS_ANNOTATIONS is defined.
    /// </summary>
    public RazorImportNamespaceAttribute (string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }

  /// <summary>
  /// Allows to explicitly inject values in Razor defined properties into resolution context.
  /// Currently only <see cref="string"/> values are supported by ReSharper
  /// </summary>
  [Conditional ("JETBRAINS_ANNOTATIONS")]
  [AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute
  {
    /// <summary>
    /// Both strings are stored as given, and nothing checks that Type names an existing type.
    /// </summary>
    public RazorInjectionAttribute (string type, string fieldName)
    {
      Type = type;
      FieldName = fieldName;
    }

    public string Type { get; private set; }
    public string FieldName { get; private set; }
  }
}
