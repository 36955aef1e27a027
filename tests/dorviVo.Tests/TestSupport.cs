using System;
using System.Diagnostics;
using System.Threading.Tasks;
using dorviVo.Base.Data;
using dorviVo.Database;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace dorviVo.Tests
{
    /// <summary>
    /// Setup steps the Data, App and Ui test bases share.
    /// </summary>
    internal static class TestSupport
    {
        public static void Replace<T>(Func<T> factory) where T : class
        {
            SimpleIoc.Default.Unregister<T>();
            SimpleIoc.Default.Register(factory);
        }

        /// <summary>
        /// Opens the database of the DatabasePath setting as the app does at start-up (DatabaseRequestFunctions
        /// migrates it) and gives the seeded admin a known hash (the operator's first step).
        /// </summary>
        public static void OpenDatabaseWithAdminHash(string hash)
        {
            Replace<IRequestFunctions>(() => new DatabaseRequestFunctions());
            SimpleIoc.Default.GetInstance<IRequestFunctions>();
            using (var context = new DorviVoContext())
            {
                context.User.Find(1).PasswordHash = hash;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Waits for what another thread or an async-void command sets when it is done.
        /// </summary>
        public static async Task UntilAsync(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                await Task.Delay(10);
            }
        }
    }
}
