using System;

namespace SOLTATOR.Models
{
    #region delegates
	/// <summary>
	/// Represents the method that will handle the Operation.Completed event.
	/// </summary>
    public delegate void OnOperationCompleted(object sender, EventArgs e);
    #endregion
}
