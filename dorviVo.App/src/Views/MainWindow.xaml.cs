/*
 * Hosts the application shell. The window builds its MainViewModel, resumes it once loaded, and
 * asks it before closing whether shutdown may go ahead. A top strip lets the user drag the window
 * or toggle maximise with a double click. Test buttons resolve the shared StateManager from the
 * SimpleIoc container to show a patient dialog, an OK dialog, a yes/no dialog or a two-second busy
 * state.
 */
namespace dorviVo.App.Views
{
    using dorviVo.App.ViewModels.Dialogs;
    using dorviVo.App.Utils.StateManager;
    using GalaSoft.MvvmLight.Ioc;
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using dorviVo.App.Models;
    using dorviVo.App.ViewModels;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the current sub view model; the change callback is empty, so setting it only
        /// stores the value for bindings.
        /// </summary>
        public static readonly DependencyProperty SubViewModelProperty = DependencyProperty.Register(nameof(SubViewModel), typeof(BaseViewModel), typeof(MainWindow),
            new FrameworkPropertyMetadata((d, e) => { }));

        public MainWindow()
        {
            this.InitializeComponent();

            // Created here rather than injected; the Loaded and Closing handlers cast DataContext
            // back to MainViewModel and do nothing when the cast fails.
            this.DataContext = new MainViewModel();
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as MainViewModel;
            if (context != null)
            {
                // ConfigureAwait(true) resumes on the UI thread once the view model's resume work
                // completes.
                await context.OnResumeAsync().ConfigureAwait(true);
            }    
        }

        public BaseViewModel SubViewModel
        {
            get
            {
                return (BaseViewModel)GetValue(SubViewModelProperty);
            }

            set
            {
                SetValue(SubViewModelProperty, value);
            }
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button reacts. A double click (ClickCount 2) toggles between Maximized
            // and Normal, while a single click starts DragMove, which needs the left button to be
            // down.
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount == 2)
                {
                    if (this.WindowState != WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        this.WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    DragMove();
                }
        }

        private async void OnCreatePatientClick(object sender, RoutedEventArgs e)
        {
            var model = SimpleIoc.Default.GetInstance<PatientModel>();
            // The patient list is fetched first so the dialog view model receives it when it is
            // constructed.
            var patients = await model.GetAsync().ConfigureAwait(false);
            var pm = SimpleIoc.Default.GetInstance<StateManager>();
            await pm.ShowDialogAsync(new PatientDialogViewModel(null, patients)).ConfigureAwait(false);
        }

        private async void OnOkDialogClick(object sender, RoutedEventArgs e)
        {
            var dm = SimpleIoc.Default.GetInstance<StateManager>();
            await dm.ShowDialogAsync(new DialogViewModel("MyTitle", "This is a Dialog with only an OK button.", "OK")).ConfigureAwait(false);
        }

        private async void OnNoYesDialogClick(object sender, RoutedEventArgs e)
        {
            var dm = SimpleIoc.Default.GetInstance<StateManager>();
            await dm.ShowDialogAsync(new DialogViewModel("MyTitle", "This is a Dialog with No and Yes buttons.", "YES", "NO")).ConfigureAwait(false);
        }
        
        private async void OnTestBusyModeClick(object sender, RoutedEventArgs e)
        {
            // The object returned by EnterBusyModeAsync is disposed when the using block ends, so
            // the busy state spans the two-second delay.
            using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(false))
            {
                await Task.Delay(2000).ConfigureAwait(false);
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // A missing MainViewModel, or one that reports ready, lets the window close. Otherwise
            // closing is cancelled and the same event args go to CloseCommand, which decides what
            // happens next.
            if ((this.DataContext as MainViewModel)?.IsReadyForShutdown ?? true)
            {
                return;
            }

            e.Cancel = true;
            (this.DataContext as MainViewModel)?.CloseCommand?.Execute(e);
        }
    }
}
