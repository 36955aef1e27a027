/*
 * Code-behind for a settings control that scrolls the institution text box back into view when the
 * surrounding scroll viewer changes size.
 */
using System.Windows;
using System.Windows.Controls;

namespace dorviVo.App.Views
{
    /// <summary>
    /// Interaction logic for GeneralSettingsView.xaml
    /// </summary>
    public partial class GeneralSettingsView : UserControl
    {
        public GeneralSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every size change, but scrolls only while the institution box holds focus, so an
        /// unfocused form keeps its scroll position.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mInstitutionTextBox.IsFocused)
            {
                mInstitutionTextBox.BringIntoView();
            }
        }
    }
}
