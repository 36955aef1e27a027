/*
 * Holds a static flag that Init sets to true.
 */
namespace dorviVo.App.Models
{
    internal static class StaticTestClass
    {
        private static bool Init()
        {
            return true;
        }

        /// <summary>
        /// The field initializer calls Init during type initialization.
        /// </summary>
        public static bool IsInitialized = Init();
    }
}
