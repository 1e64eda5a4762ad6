/*
 * Declares the callback shape for raising operation exceptions with their event arguments.
 */
namespace SOLTATOR.Models
{
    public delegate void OnOperationException(object sender, OperationExceptionEventArgs e);
}
