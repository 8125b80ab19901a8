/// <summary>
/// Mutable per-transfer state: completion flag, retry count, target and index.
/// </summary>
sealed class TransferState
{
    public bool isComplete;
    public int retryCount;
    public UpdateTarget target;
    public int index;
}
