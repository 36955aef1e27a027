namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Whether a test detail shows a single test or one side of a comparison.
    /// </summary>
    public enum TestType
    {
        SingleTest,
        CompareLeft,
        CompareRight
    }
}
