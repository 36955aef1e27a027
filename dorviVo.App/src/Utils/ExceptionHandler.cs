using System;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base.Utils;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Hands exceptions nobody caught to the ExceptionObservable, whose observers show them.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (SimpleIoc.Default.IsRegistered<ExceptionObservable>())
            {
                SimpleIoc.Default.GetInstance<ExceptionObservable>().Notify(e.ExceptionObject as Exception);
            }
        }
    }
}
