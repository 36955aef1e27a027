/*
 * Reports one fixed edition, Research, through IAppVariant: its enum value, a lower-case folder
 * name, localized edition and product names, and membership checks. Every overload without a
 * parameter passes APP_VARIANT to its parameterized twin, so this constant alone decides every
 * answer. Localized names come from the resources, and values without a case fall back to their
 * enum name.
 */
using System.Linq;
using dorviVo.App.Properties;
using dorviVo.Base.Utils;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// The edition this build of the app is: Research.
    /// </summary>
    public class AppVariant : IAppVariant
    {
        /// <summary>
        /// This is the single source of the edition; no method reads it from settings.
        /// </summary>
        private const AppVariantType APP_VARIANT = AppVariantType.Research;

        public AppVariantType GetAppVariant()
        {
            return APP_VARIANT;
        }

        /// <summary>
        /// The edition's folder name, e.g. "research".
        /// </summary>
        public string GetAppVariantName()
        {
            // The invariant culture keeps the folder name independent of the user's culture.
            return APP_VARIANT.ToString().ToLowerInvariant();
        }

        public string GetAppVariantNameLocalized(AppVariantType appVariant)
        {
            switch (appVariant)
            {
                case AppVariantType.Research:
                    return Resources.Product_Variant_Research_Name;
                case AppVariantType.Medical:
                    return Resources.Product_Variant_Medical_Name;
                case AppVariantType.Therapy:
                    return Resources.Product_Variant_Therapy_Name;
                case AppVariantType.Trainer:
                    return Resources.Product_Variant_Trainer_Name;
                case AppVariantType.Physio:
                    return Resources.Product_Variant_Physio_Name;
                default:
                    // A value with no case above is returned as its bare, unlocalized enum name.
                    return appVariant.ToString();
            }
        }

        public string GetAppVariantNameLocalized()
        {
            return GetAppVariantNameLocalized(APP_VARIANT);
        }

        public string GetProductNameLocalized(AppVariantType appVariant)
        {
            // The result is the product line name, one space, then the localized edition name.
            return $"{Resources.Product_Line_Name} {GetAppVariantNameLocalized(appVariant)}";
        }

        public string GetProductNameLocalized()
        {
            return GetProductNameLocalized(APP_VARIANT);
        }

        public bool IsAppVariant(AppVariantType appVariant)
        {
            return APP_VARIANT == appVariant;
        }

        public bool IsNotAppVariant(AppVariantType appVariant)
        {
            return !IsAppVariant(appVariant);
        }

        public bool IsAppVariantAny(params AppVariantType[] appVariant)
        {
            // An empty argument list gives false. An explicit null array makes Contains throw.
            return appVariant.Contains(APP_VARIANT);
        }

        public bool IsNotAppVariantAny(params AppVariantType[] appVariants)
        {
            // Because this negates IsAppVariantAny, an empty argument list gives true.
            return !IsAppVariantAny(appVariants);
        }
    }
}
