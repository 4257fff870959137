using System;
using ZaldeZo;

/// <summary>
/// Thrown when the configured folders and the sample photos together give fewer photos than the
/// screensaver needs.
/// </summary>
internal sealed class NotEnoughPhotosException : Exception
{
    public NotEnoughPhotosException()
        : base(Configuration.MinPhotosNotReachedMessages)
    {
    }
}
