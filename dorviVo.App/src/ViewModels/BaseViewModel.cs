/*
 * Gives view models a shared way to run command bodies so that an exception they throw becomes an
 * error dialog instead of escaping. Both HandleExceptions overloads catch the exception and pass
 * its message to ShowErrorDialog. ShowErrorDialog builds a DialogViewModel and shows it through
 * the StateManager taken from the SimpleIoc container. Subclasses must also supply OnResumeAsync
 * and OnSuspendAsync, which MainViewModel calls as content and dialogs come and go.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Base class for view models
    /// </summary>
    public abstract class BaseViewModel : ViewModelBase
    {
        protected virtual async void HandleExceptions(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                await ShowErrorDialog(e.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this, so the awaited body's exceptions are caught
        /// here. When a debugger is attached it stops first.
        /// </summary>
        protected virtual async void HandleExceptions(Func<Task> asyncAction)
        {
            try
            {
                if (asyncAction != null) await asyncAction().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();
                await ShowErrorDialog(e.Message).ConfigureAwait(false);
            }
        }

        protected Task ShowErrorDialog(string message)
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();
            var dlg = new DialogViewModel(Resources.Dialog_Error_Title, message, Resources.Dialog_Error_Ok);
            return sm.ShowDialogAsync(dlg);
        }

        public abstract Task OnResumeAsync();

        public abstract Task OnSuspendAsync();
    }
}
