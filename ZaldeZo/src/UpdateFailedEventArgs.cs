using System;

namespace ZaldeZo
{
    /// <summary>
    /// Carries the exception that ended an update. The field is public and writable.
    /// </summary>
    public class UpdateFailedEventArgs : EventArgs
    {
        public Exception Exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFailedEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception that caused the update to fail.</param>
        public UpdateFailedEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }
}
