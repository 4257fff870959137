using System;
using System.Collections.Generic;
using System.Resources;

namespace ZaldeZo
{
	/// <summary>
	/// Builds translated lists of enum names, with resources looked up under category_EnumTypeName.
	/// </summary>
	public class LanguageUtils
	{
		/// <summary>
		/// Gets a list of translated values of the given enum type
		/// </summary>
		/// <typeparam name="EnumType">type of the enum</typeparam>
		/// <param name="resourceManager">resource manager in which the translation exists</param>
		/// <param name="category">category name, the values will be look for under category_Enum_Name</param>
		public static TranslatedValue[] GetTranslationsForEnum<EnumType>(ResourceManager resourceManager, string category)
		{
			Type enumType = typeof(EnumType);
			// Names come in Enum.GetNames order, which is sorted by underlying value.
			var enumNames = Enum.GetNames(enumType);
			var translationValues = new TranslatedValue[enumNames.Length];

			int i = 0;
			foreach (var name in enumNames)
			{
				translationValues[i++] = TranslatedValue.FromResource(resourceManager, String.Format("{0}_{1}", category, enumType.Name), name);
			}

			return translationValues;
		}

		public static EnumType GetEnumFromTranslation<EnumType>(TranslatedValue translatedValue)
		{
			// Throws ArgumentException when the name is not a member of the enum.
			return (EnumType)Enum.Parse(typeof(EnumType), translatedValue.Name);
		}

		public static TranslatedValue[] GetTranslationsForArray<EnumType>(ResourceManager resourceManager, string category, IList<EnumType> list)
		{
			Type enumType = typeof(EnumType);
			var translationValues = new TranslatedValue[list.Count];

			int i = 0;
			foreach (var item in list)
			{
				// item.ToString() gives the enum name, so the key matches that used by
				// GetTranslationsForEnum.
				translationValues[i++] = TranslatedValue.FromResource(resourceManager, String.Format("{0}_{1}", category, enumType.Name), item.ToString());
			}

			return translationValues;
		}
	}
}
