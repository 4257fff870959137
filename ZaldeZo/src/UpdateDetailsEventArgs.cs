using System;

namespace ZaldeZo
{
    /// <summary>
    /// Provides event information for <see cref="SoftwareUpdater"/>.
    /// </summary>
    public class UpdateDetailsEventArgs : EventArgs
    {
        /// <summary>
        /// Determines if update is available.
        /// </summary>
        public bool HasUpdate;
        /// <summary>
        /// Gets arguments of recently-ran <see cref="SoftwareUpdater.BeginCheckForUpdates"/> action.
        /// </summary>
        public UpdateDetails Details;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateDetailsEventArgs"/> class.
        /// </summary>
        /// <param name="details">Update details.</param>
        /// <param name="hasUpdate">Whether an update is available or not.</param>
        public UpdateDetailsEventArgs(UpdateDetails details, bool hasUpdate)
        {
            // HasUpdate is passed separately and not derived from details. Both fields are public
            // and writable, so a handler can change what later handlers see.
            this.HasUpdate = hasUpdate;
            this.Details = details;
        }
    }
}
