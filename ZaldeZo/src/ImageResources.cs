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

	internal static Bitmap GetGroupBoxFrame()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243275), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetShareFormBackground()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243379), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetConfigurationDialogBackground()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243356), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetFacebookShareImage()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243451), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetPieceOverlay()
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

	internal static Bitmap GetGridTileTopLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243550), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileVerticalEvenLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243532), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileVerticalEvenRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243643), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileVerticalOddLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243626), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileVerticalOddRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243609), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileBottomLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243608), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileBottom()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243591), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileBottomRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243702), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileCenter()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243685), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileCommon()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243668), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileTop()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243651), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileTopRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243761), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalEvenTop()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243759), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalOddTop()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243741), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalOddCenter()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243723), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalEvenCenter()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243833), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalOddBottom()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243831), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetGridTileHorizontalEvenBottom()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243813), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabIcon()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243795), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetAboutDialogBackground()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243781), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetBitmap30()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243887), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabNormalMiddle()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243858), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabNormalRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243843), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabHoverMiddle()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243953), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabHoverRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243944), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabHoverLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243916), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabNormalLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244017), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabSelectedMiddle()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244016), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabSelectedRight()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446243978), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTabSelectedLeft()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244081), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}

	internal static Bitmap GetTwitterShareImage()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringResolver.ResolveString(-446244057), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
}
