namespace dorviVo.App.Views.Controls
{
    /// <summary>
    /// The range marker of the line chart that is moved; None while no marker is dragged.
    /// </summary>
    public enum MarkerType
    {
        None,
        Left,
        Right
    }
}
