/*
 * Code-behind that keeps keyboard focus on the play/pause button and turns keys pressed there into
 * commands. Clicking the background, or any change in the button's enabled state, sends focus back
 * to it. Focus changes set IsVerticalIndicatorFocused on the TestControlViewModel. Return and
 * Space run the button's own command, and arrow keys run ShiftCursorCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using dorviVo.App.ViewModels;

namespace dorviVo.App.Views
{
    /// <summary>
    /// Interaction logic for TestControlView.xaml
    /// </summary>
    public partial class TestControlView : UserControl
    {
        public TestControlView()
        {
            InitializeComponent();
        }

        private async void TestControlView_OnInitialized(object sender, EventArgs e)
        {
        }

        private async void TestControlView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void mPlayPauseButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Keyboard.Focus(mPlayPauseButton);
        }

        private void mBackground_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks already handled by an inner control leave focus alone; marking this one
            // handled stops later handlers on the route from acting on it.
            if (e.Handled)
            {
                return;
            }
	
            e.Handled = true;  
            Keyboard.Focus(mPlayPauseButton);
        }

        private void PlayPause_KeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
	        // Focus on either the play/pause button or the video ratio combo box counts as
	        // focused; any other target, including none, clears the flag. Nothing changes without
	        // a TestControlViewModel DataContext.
	        if (e.NewFocus == mPlayPauseButton || e.NewFocus == mVideoRatioCombobox)
	        {
		        var model = DataContext as TestControlViewModel;
		        if (model == null)
		        {
			        return;
		        }
		        model.IsVerticalIndicatorFocused = true;
	        }
	        else
	        {
		        var model = DataContext as TestControlViewModel;
		        if (model == null)
		        {
			        return;
		        }
		        model.IsVerticalIndicatorFocused = false;                
	        }
        }

        private void PlayPause_KeyDown(object sender, KeyEventArgs e)
        {
	        if (e.Handled)
	        {
		        return;
	        }
            // The key is marked handled up front and only the default branch releases it. As a
            // result, PageUp, PageDown, Home and End are swallowed with no action, and an early
            // return on a missing view model also leaves the key handled.
            e.Handled = true;
            
	        switch (e.Key)
	        {
		        case Key.Prior:
			        break;
		        case Key.Next:
			        break;
		        case Key.End:
			        break;
		        case Key.Home:
			        break;
		        case Key.Return:
		        case Key.Space:
			        // CanExecute is checked before Execute; a null command makes the check false,
			        // so the key is consumed without running anything.
			        if (this.mPlayPauseButton.Command?.CanExecute(this.mPlayPauseButton.CommandParameter) ?? false)
			        {
				        this.mPlayPauseButton.Command?.Execute(this.mPlayPauseButton.CommandParameter);
			        }

			        break;
		        case Key.Left:
		        case Key.Down:
		        {
			        var model = DataContext as TestControlViewModel;
			        if (model == null)
			        {
				        return;
			        }
			        // Left and Down shift the cursor by -100, Up and Right by +100; the value is
			        // passed as the command parameter and its unit depends on ShiftCursorCommand.
			        var shift = -100;
			        if (model.ShiftCursorCommand?.CanExecute(shift) ?? false)
			        {
				        model.ShiftCursorCommand?.Execute(shift);
			        }

			        break;
		        }
		        case Key.Up:
		        case Key.Right:
		        {
			        var model = DataContext as TestControlViewModel;
			        if (model == null)
			        {
				        return;
			        }
			        var shift = 100;
			        if (model.ShiftCursorCommand?.CanExecute(shift) ?? false)
			        {
				        model.ShiftCursorCommand?.Execute(shift);
			        }

			        break;
		        }
		        default:
			        e.Handled = false;
			        break;
	        }
        }
    }
}
