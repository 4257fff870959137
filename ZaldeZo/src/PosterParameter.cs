namespace ZaldeZo
{
    /// <summary>
    /// Represents a parameter that can be used when rendering a poster.
    /// </summary>
    public sealed partial class PosterParameter
    {
        public string Value { get; private set; }
        public string ContentType { get; private set; }

        public PosterParameter(string value, string contentType)
        {
            this.Value = value;
            this.ContentType = contentType;
        }

        /// <summary>
        /// A bare string converts implicitly to a parameter whose ContentType is left null.
        /// </summary>
        public static implicit operator PosterParameter(string value)
        {
            return new PosterParameter(value, null);
        }
    }
}
