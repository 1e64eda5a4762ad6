namespace SOLTATOR.Models {
    /// <summary>
    /// Represents the interface that every operation that the library provides
    /// </summary>
    internal interface IOperation {
        /// <summary>
        /// Gets the OperationCompleted delegate method (sender)
        /// </summary>
        OnOperationCompleted GetLastOperationCompletedEvent();
        /// <summary>
        /// Gets the OperationProgressChanged delegate method (sender)
        /// </summary>
        OnOperationProgressChanged GetLastOperationProgressChangedEvent();
        /// <summary>
        /// Gets the OperationException delegate method (sender)
        /// </summary>
        OnOperationException GetLastOperationExceptionEvent();

        /// <summary>
        /// Occurs when the operation has encountered an error.
        /// </summary>
        event OnOperationException OperationException;

        /// <summary>
        /// Occurs when the operation has completed.
        /// </summary>
        event OnOperationCompleted OperationCompleted;

        /// <summary>
        /// Occurs when the operation progress has changed.
        /// </summary>
        event OnOperationProgressChanged OperationProgressChanged;
    }
}
