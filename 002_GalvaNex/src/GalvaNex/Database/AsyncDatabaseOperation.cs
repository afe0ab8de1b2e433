using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using FirebirdSql.Data.Services;

using log4net;

namespace GalvaNex.Database
{
    /// <summary>
    /// Represents a database-related operation that is to be executed
    /// asynchronously and raises a completion event when finished.
    /// </summary>
    /// <typeparam name="T">
    /// The type of database service to use for execution.
    /// </typeparam>
    [SuppressMessage("Microsoft.Naming", "CA1708:IdentifiersShouldDifferByMoreThanCase", Justification="applyMaintenanceRecordsPart1AsyncOperation belongs to a separate object instance.")]
    internal class AsyncDatabaseOperation<T> where T : FbService
    {
        /// <summary>
        /// The lock object for the operation.
        /// </summary>
        private readonly object syncRoot = new object();
        
        /// <summary>
        /// The Log4Net logger.
        /// </summary>
        private static readonly ILog Log =  LogManager.GetLogger(
            "GalvaNex.Database.AsyncDatabaseOperation"
        );
        /// <summary>
        /// The delegate that performs the operation.
        /// </summary>
        private readonly Action executeAction;

        /// <summary>
        /// Information about the point of invocation where results should
        /// be returned.
        /// </summary>
        private AsyncOperation asyncOperation;

        /// <summary>
        /// True if asynchronous method has been called, but has not
        /// completed.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// The results produced.
        /// </summary>
        private readonly List<string> results = new List<string>();

        /// <summary>
        /// Initializes a new instance of the AsyncDatabaseOperation class.
        /// </summary>
        /// <param name="firebirdService">
        /// The database service to use for execution.
        /// </param>
        /// <param name="executeAction">
        /// The delegate that performs the operation.
        /// </param>
        public AsyncDatabaseOperation(T firebirdService, Action executeAction)
        {
            // The service is not stored; only its output is collected, and the handler stays
            // attached for the life of the service object.
            this.executeAction = executeAction;

            // Output lines are added to one list, which each run clears when it starts.
            firebirdService.ServiceOutput += HandleServiceOutput;
        }

        /// <summary>
        /// Raised when the operation finished successfully or with error.
        /// Please use Cancelled property to find that a cancel was
        /// called.
        /// </summary>
        public event EventHandler<DatabaseOperationCompletedEventArgs>
            ExecutionCompleted;

        /// <summary>
        /// Gets a value indicating whether the operation is still busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (syncRoot)
                {
                    return isBusy;
                }
            }
        }

        /// <summary>
        /// Starts executing the operation asynchronously.
        /// </summary>
        public void ExecuteAsync()
        {
            Log.Info("Execute async");

            lock (syncRoot)
            {
                // Only one run at a time; the check and setting of the flag happen under the lock
                // so two callers cannot both start.
                if (true == this.isBusy)
                {
                    throw new InvalidOperationException(
                        "Previous call to ExecuteAsync has not completed.");
                }
                this.isBusy = true;
                results.Clear();

                // This returns the synchronization context for the current
                // thread.
                this.asyncOperation =
                    AsyncOperationManager.CreateOperation(null);
            }

            // The work runs on a pool thread; any exception from the action is caught there and
            // reported as the completion error.
            ThreadPool.QueueUserWorkItem(state => ExecutionImplementation());
        }

        /// <summary>
        /// Raises the ExecutionCompleted event.
        /// </summary>
        /// <param name="e">
        /// The results of asynchronous operation.
        /// </param>
        protected virtual void OnExecutionCompleted(
        DatabaseOperationCompletedEventArgs e)
        {
            RaiseEvent(ExecutionCompleted, e);
        }

        /// <summary>
        /// Contains method body that does all execution.
        /// </summary>
        private void ExecutionImplementation()
        {
            Log.Info("Execute - begin");

            try
            {
                // The action must use the service passed to the constructor, or no output reaches
                // the results.
                executeAction.Invoke();
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Execution error: {0}", ex);
                PostExecutionCompleted(ex, null);
                return;
            }

            PostExecutionCompleted(null, results);

            Log.Info("Execute - end");
        }

        /// <summary>
        /// This method is invoked after the execution of all records has
        /// completed.
        /// </summary>
        /// <param name="error">
        /// Any error that occurred during execution or null.
        /// </param>
        /// <param name="result">
        /// The operation result.
        /// </param>
        private void PostExecutionCompleted(
            Exception error,
            IEnumerable<string> result)
        {
            // The busy flag may be updated by multiple threads, the running
            // flag may be observed by the main thread and asyncOperation is
            // only safe to access while the lock is held

            DatabaseOperationCompletedEventArgs e;
            // Copied under the lock and used outside it, so the completion is posted without
            // holding the lock and a new run may start once isBusy is cleared.
            AsyncOperation localAsyncOperation;

            lock (syncRoot)
            {
                localAsyncOperation = this.asyncOperation;

                e = new DatabaseOperationCompletedEventArgs(
                    error,
                    false,
                    null,
                    result);

                // Cleared before the event is posted, so a handler of ExecutionCompleted may start
                // a new run.
                this.isBusy = false;

                Log.Debug("Clear async operation");
                this.asyncOperation = null;
            }

            // On error the results are null; reading Results on such arguments throws because
            // RaiseExceptionIfNecessary rethrows the error.
            localAsyncOperation.PostOperationCompleted(
                state => OnExecutionCompleted(e),
                null);
        }

        private void HandleServiceOutput(
            object sender,
            ServiceOutputEventArgs e)
        {
            Log.InfoFormat("{0}", e.Message);
            results.Add(e.Message);
        }

        private void RaiseEvent<TU>(EventHandler<TU> handler, TU e)
            where TU : EventArgs
        {
            if (null != handler)
            {
                handler(this, e);
            }
        }

    }
}
