namespace dorviVo.App.Utils.StateManager
{
    /// <summary>
    /// The answer of a dialog. A destructive answer (delete, discard) is Negative.
    /// </summary>
    public enum DialogResult
    {
        Positive,
        Negative,
        Cancel
    }
}
