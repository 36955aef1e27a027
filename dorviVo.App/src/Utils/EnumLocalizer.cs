using System;
using dorviVo.App.Properties;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Looks up the text of an enum value in the resources under "&lt;EnumType&gt;_&lt;Value&gt;".
    /// </summary>
    public static class EnumLocalizer
    {
        public static string ToLocalizedString(this Enum value)
        {
            return Resources.ResourceManager.GetString($"{value.GetType().Name}_{value}", Resources.Culture) ?? value.ToString();
        }
    }
}
