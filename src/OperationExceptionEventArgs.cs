/*
 * Carries the exception caught during an operation to OperationException handlers.
 */
using System;

namespace SOLTATOR.Models
{
    public class OperationExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
