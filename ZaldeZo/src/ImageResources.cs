using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ImageResources
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceManager, null))
		{
			ResourceManager manager = new ResourceManager(StringResolver.ResolveString(-446243313), typeof(ImageResources).Assembly);
			resourceManager = manager;
		}
		return ImageResources.resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return ImageResources.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		ImageResources.resourceCulture = culture;
	}

	internal static Bitmap GetBitmap01()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243275), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap02()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243379), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap03()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243356), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap04()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243451), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap05()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243434), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap06()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243430), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap07()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243400), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap08()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243482), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap09()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243580), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap10()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243550), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap11()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243532), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap12()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243643), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap13()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243626), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap14()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243609), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap15()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243608), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap16()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243591), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap17()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243702), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap18()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243685), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap19()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243668), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap20()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243651), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap21()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243761), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap22()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243759), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap23()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243741), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap24()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243723), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap25()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243833), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap26()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243831), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap27()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243813), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap28()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243795), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap29()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243781), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap30()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243887), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap31()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243858), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap32()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243843), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap33()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243953), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap34()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243944), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap35()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243916), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap36()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244017), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap37()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244016), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap38()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243978), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap39()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244081), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap40()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244057), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
}
