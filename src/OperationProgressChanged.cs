namespace SOLTATOR.Models
{
    /// <summary>
    /// Reports progress as a plain integer percentage; no range is enforced here.
    /// </summary>
    public delegate void OnOperationProgressChanged(object sender, int percent);
}
