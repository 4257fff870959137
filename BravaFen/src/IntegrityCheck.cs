namespace Elsalor
{
    /// <summary>
    /// Stand-in for the assembly token that StringTable folds into its seed. The real token is
    /// part of the hidden-string scheme, which is not decoded here, so it is always 0.
    /// </summary>
    internal static class IntegrityCheck
    {
        internal static long ComputeAssemblyToken()
        {
            return 0L;
        }
    }
}
