namespace dorviVo.App
{
    /// <summary>
    /// The languages the app can show; stored by name in the Language setting.
    /// </summary>
    public enum AppLanguage
    {
        English,
        German,
    }
}
