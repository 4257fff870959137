using System.Globalization;

internal sealed class CultureOption
{
	private CultureInfo culture;

	public CultureOption(string cultureName)
	{
		this.culture = new CultureInfo(cultureName);
	}

	/// <summary>
	/// The native name is what a language list shows, so each language appears in its own script.
	/// </summary>
	public override string ToString()
	{
		return this.culture.NativeName;
	}

	public string GetCultureName()
	{
		return this.culture.Name;
	}
}
