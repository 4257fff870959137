using System;

namespace ZaldeZo
{
    /// <summary>
    /// Describes an event that is the result of failed
    /// file upload or download action.
    /// </summary>
    public sealed class TransferFailedEventArgs : EventArgs
    {
        Exception exception;

        /// <summary>
        /// Creates an object describing a transfer fail event.
        /// </summary>
        /// <param name="exception">The exception that caused failure.</param>
        public TransferFailedEventArgs(Exception exception)
        {
            // The exception is stored as given, with no null check.
            this.exception = exception;
        }

        /// <summary>
        /// The exception that caused failure.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
        }
    }

    /// <summary>
    /// Describes file transfer progress with this <see cref="TransferProgressEventArgs"/> object.
    /// </summary>
    public sealed class TransferProgressEventArgs : EventArgs
    {
        private long totalBytes;
        private long currentByte;
        private float speed;

        /// <summary>
        /// Creates a new <see cref="TransferProgressEventArgs"/> object.
        /// </summary>
        /// <param name="currentByte">Last transfered byte.</param>
        /// <param name="totalBytes">Total bytes to be transfered.</param>
        /// <param name="speed">Transfer speed in bytes/second.</param>
        public TransferProgressEventArgs(long currentByte, long totalBytes, float speed)
        {
            this.currentByte = currentByte;
            this.totalBytes = totalBytes;
            this.speed = speed;
        }

        /// <summary>
        /// Gets transfer operation progress.
        /// </summary>
        public float ProgressPercents
        {
            // The multiply is done in long before the float division. For example, 512 of 2048
            // bytes gives 25. A TotalBytes of 0 produces infinity or NaN, not an exception.
            get { return (float)(currentByte * 100L) / totalBytes; }
        }

        /// <summary>
        /// Gets total number of bytes to be transfered.
        /// </summary>
        public long TotalBytes
        {
            get { return totalBytes; }
        }

        /// <summary>
        /// Gets last transfered byte.
        /// </summary>
        public long CurrentByte
        {
            get { return currentByte; }
        }

        /// <summary>
        /// Gets transfer speed in bytes/second.
        /// </summary>
        public float Speed
        {
            get { return speed; }
        }

        /// <summary>
        /// Gets how many seconds left for the operation to be completed.
        /// </summary>
        public long SecondsLeft
        {
            get
            {
                long bytesLeft = totalBytes - currentByte;
                // The division is in float and then truncates toward zero. For example, 3000 bytes
                // left at 1000 bytes/s gives 3.
                return (long)(bytesLeft / speed);
            }
        }
    }
}
