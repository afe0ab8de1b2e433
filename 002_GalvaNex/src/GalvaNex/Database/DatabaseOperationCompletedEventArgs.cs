using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalvaNex.Database
{
    /// <summary>
    /// Arguments for asynchronous database operation completed events.
    /// </summary>
    internal class DatabaseOperationCompletedEventArgs
        : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The results of the operation.
        /// </summary>
        private readonly IEnumerable<string> results;

        /// <summary>
        /// Initializes a new instance of the
        /// DatabaseOperationCompletedEventArgs class.
        /// </summary>
        /// <param name="error">
        /// Any error that occurred during asynchronous operation.
        /// </param>
        /// <param name="cancelled">
        /// Indicates whether the asynchronous execution was cancelled.
        /// </param>
        /// <param name="userState">
        /// The unique user state.
        /// </param>
        /// <param name="results">
        /// The operation results.
        /// </param>
        public DatabaseOperationCompletedEventArgs(
            Exception error,
            bool cancelled,
            object userState,
            IEnumerable<string> results)
            : base(error, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Gets the operation results.
        /// </summary>
        public IEnumerable<string> Results
        {
            get
            {
                // Throws when the operation failed or was cancelled, so callers must check Error
                // before reading the results.
                this.RaiseExceptionIfNecessary();
                return this.results;
            }
        }
    }
}
