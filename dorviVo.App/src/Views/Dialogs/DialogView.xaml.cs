/*
 * Lets the Enter key confirm a dialog. The view takes keyboard focus once loaded, and a preview
 * key handler runs the DialogViewModel's PositiveCommand on Return and marks the key handled.
 */
namespace dorviVo.App.Views.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using dorviVo.App.ViewModels.Dialogs;

    public partial class DialogView : UserControl
    {
        public DialogView()
        {
            InitializeComponent();

            this.Loaded += (object sender, RoutedEventArgs args) => this.Focus();
        }

        private void onPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (this.DataContext as DialogViewModel)?.PositiveCommand.Execute(null);
                // Marking it handled stops the Return key from reaching the focused button or
                // later handlers.
                e.Handled = true;
            }
        }
    }
}
