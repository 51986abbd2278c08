/*
 * Wraps a resource key whose ToString gives the localized text found through
 * XamlLocalization.Dynamic.
 */
namespace Calmedor.Common.Localization
{
  public class ResourceName
  {
    public string Name=>resourceName;

    public ResourceName(string value)
    {
      resourceName = value;
    }

    public override string ToString()
    {
      return XamlLocalization.Dynamic.GetResourceValue(this);
    }

    private readonly string resourceName;
  }
}
