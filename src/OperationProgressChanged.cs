namespace SOLTATOR.Models
{
    /// <summary>
    /// Reports progress as the number of items finished so far: documents merged or parts written.
    /// </summary>
    public delegate void OnOperationProgressChanged(object sender, int progress);
}
