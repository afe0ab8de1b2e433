using System;
using System.Collections.Generic;

namespace GalvaNex.Database
{
    /// <summary>
    /// Represents the event data associated with Database Maintenance
    /// execution progress.
    /// </summary>
    internal class MaintenanceProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MaintenanceProgressEventArgs
        /// class.
        /// </summary>
        /// <param name="message">
        /// The progress message.
        /// </param>
        public MaintenanceProgressEventArgs(string message)
        {
            // Packing data into array to ensure that different kind of data
            // can be stored even in the future releases.
            Messages = new[] { message };
        }

        /// <summary>
        /// Initializes a new instance of the MaintenanceProgressEventArgs
        /// class.
        /// </summary>
        /// <param name="messages">
        /// The progress messages.
        /// </param>
        public MaintenanceProgressEventArgs(IEnumerable<string> messages)
        {
            // The sequence is kept as passed, not copied, so later changes to it are seen by
            // handlers.
            Messages = messages;
        }

        /// <summary>
        /// Gets the progress messages.
        /// </summary>
        public IEnumerable<string> Messages { get; private set; }
    }
}
