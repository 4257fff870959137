using System;
using System.Windows.Forms;
using ZaldeZo;

/// <summary>
/// Failure while loading the screensaver, with the severity that picks the icon of the message
/// shown to the user.
/// </summary>
public sealed class PlayerLoadException : Exception
{
    /// <summary>
    /// Gets the severity of the failure.
    /// </summary>
    public SeverityLevel Severity { get; private set; }

    public PlayerLoadException(String message, SeverityLevel severity)
        : base(message)
    {
        this.Severity = severity;
    }

    /// <summary>
    /// Returns the message box icon for a severity.
    /// </summary>
    public static MessageBoxIcon SeverityToIcon(SeverityLevel severity)
    {
        switch (severity)
        {
            case SeverityLevel.Low:
                return MessageBoxIcon.Information;
            case SeverityLevel.High:
                return MessageBoxIcon.Error;
            default:
                return MessageBoxIcon.Exclamation;
        }
    }
}
