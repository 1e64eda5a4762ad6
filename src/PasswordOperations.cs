/*
 * Declares the callback shape used when an operation needs a password.
 */
namespace SOLTATOR.Models
{
    public delegate void OnPasswordNeeded(object sender, PasswordNeededEventArgs arg);
}
