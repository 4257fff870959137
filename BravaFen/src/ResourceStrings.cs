using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
  private static ResourceManager resourceManager;
  private static CultureInfo culture;

  internal static ResourceManager GetResourceManager()
  {
    if (object.ReferenceEquals(resourceManager, null))
    {
      ResourceManager manager = new ResourceManager(StringTable.LookupString(1264247013), typeof(ResourceStrings).Assembly);
      resourceManager = manager;
    }
    return resourceManager;
  }

  internal static CultureInfo GetCulture()
  {
    return culture;
  }

  internal static void SetCulture(CultureInfo value)
  {
    culture = value;
  }
}
