namespace dorviVo.App.Models
{
    /// <summary>
    /// Side of the comparison view a test is selected for.
    /// </summary>
    public enum CompareSelectionType
    {
        Left,
        Right
    }
}
