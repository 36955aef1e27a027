namespace dorviVo.Base.Utils
{
    /// <summary>
    /// Provide wrappers and get() method for features based on the current
    /// AppVariant or a given AppVariant.
    /// </summary>
    public interface IAppVariant
    {
        AppVariantType GetAppVariant();

        string GetAppVariantName();

        string GetAppVariantNameLocalized(AppVariantType appVariant);

        string GetAppVariantNameLocalized();

        string GetProductNameLocalized(AppVariantType appVariant);

        string GetProductNameLocalized();

        bool IsAppVariant(AppVariantType appVariant);

        bool IsNotAppVariant(AppVariantType appVariant);

        bool IsAppVariantAny(params AppVariantType[] appVariant);

        bool IsNotAppVariantAny(params AppVariantType[] appVariants);
    }
}
