namespace ZaldeZo
{
    using System.Resources;
    using System.Text;

    /// <summary>
    /// Provides names and translated names for name-value pair tuples.
    /// </summary>
    public struct TranslatedValue
    {
        /// <summary>
        /// Builds a <see cref="TranslatedValue"/> object using a resource object and some parameters.
        /// </summary>
        /// <param name="resourceManager">The <see cref="System.Resources.ResourceManager"/> object to use to obtain string from.</param>
        /// <param name="category">The category designating the resource object.</param>
        /// <param name="name">The name of the desired value.</param>
        /// <returns>A <see cref="TranslatedValue"/> object containing a value and its translation.</returns>
        public static TranslatedValue FromResource(ResourceManager resourceManager, string category, string name)
        {
            TranslatedValue value = new TranslatedValue();

            value.Name = name;
            // The resource key is category and name joined by an underscore. For example, "Fit" and
            // "Stretch" look up "Fit_Stretch".
            value.TranslatedString = resourceManager.GetString(string.Format("{0}_{1}", category, name));
            // A missing or empty resource falls back to the untranslated name, so the display text
            // is empty only when name is.
            if (string.IsNullOrEmpty(value.TranslatedString))
            {
                value.TranslatedString = name;
            }

            return value;
        }

        /// <summary>
        /// Gets the translated string for the name-value tuple.
        /// </summary>
        /// <returns>Translated string for declared name-value pair.</returns>
        public override string ToString()
        {
            // A default-constructed value has null fields, so this returns null.
            return this.TranslatedString;
        }

        /// <summary>
        /// Gets or sets the name for the name-value tuple.
        /// </summary>
        public string Name;
        /// <summary>
        /// Gets or sets the translated string for the name-value tuple.
        /// </summary>
        public string TranslatedString;
    }
}
