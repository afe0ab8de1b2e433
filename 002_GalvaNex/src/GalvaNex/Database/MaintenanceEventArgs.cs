using System;

namespace GalvaNex.Database
{
    /// <summary>
    /// Represents the event and event data associated with the completion of
    /// Database Maintenance execution.
    /// </summary>
    internal class MaintenanceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MaintenanceEventArgs class.
        /// </summary>
        /// <param name="succeeded">
        /// True if Database Maintenance execution was successfull.
        /// </param>
        public MaintenanceEventArgs(bool succeeded)
        {
            // Set once; the private setter keeps the value fixed after construction.
            Succeeded = succeeded;
        }

        /// <summary>
        /// Gets a value indicating whether operation completed successfull.
        /// </summary>
        public bool Succeeded { get; private set; }
    }
}
