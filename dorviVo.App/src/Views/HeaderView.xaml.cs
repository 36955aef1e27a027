/*
 * Gives the header's back button a hover highlight: entering it paints both the arrow icon and the
 * caption with the stCyanDark brush, and leaving restores the stYellow arrow and stCyan caption
 * that the XAML sets at start.
 */
namespace dorviVo.App.Views
{
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaktionslogik für HeaderView.xaml
    /// </summary>
    public partial class HeaderView : UserControl
    {
        public HeaderView()
        {
            this.InitializeComponent();
        }

        private void mBackButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // TryFindResource returns null for a missing key, so a missing brush leaves the
            // element with a null Foreground instead of throwing.
            this.mBackArrowButton.Foreground = Application.Current.TryFindResource("stCyanDark") as SolidColorBrush;
            this.mBackButtonText.Foreground = Application.Current.TryFindResource("stCyanDark") as SolidColorBrush;
        }

        private void mBackButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.mBackArrowButton.Foreground = Application.Current.TryFindResource("stYellow") as SolidColorBrush;
            this.mBackButtonText.Foreground = Application.Current.TryFindResource("stCyan") as SolidColorBrush;
        }
    }
}
