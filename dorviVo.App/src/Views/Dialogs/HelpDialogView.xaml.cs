/*
 * Fills a read-only rich text box with help text whenever the DataContext becomes a
 * HelpDialogViewModel, reading its Content as RTF; other data contexts leave the text unchanged.
 */
namespace dorviVo.App.Views.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using dorviVo.App.ViewModels.Dialogs;

    /// <summary>
    /// Interaction logic for HelpDialogView.xaml
    /// </summary>
    public partial class HelpDialogView : UserControl
    {
        public HelpDialogView()
        {
            this.InitializeComponent();
            this.DataContextChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
                {
                    if (args.NewValue is HelpDialogViewModel Vm)
                    {
                        // Selecting everything first makes Selection.Load replace the whole
                        // document instead of inserting at the caret.
                        this.contentControl.SelectAll();
                        this.contentControl.Selection.Load(Vm.Content, DataFormats.Rtf);
                    }
                };
        }
    }
}
