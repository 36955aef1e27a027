/*
 * Slider for the offset between a test's video and its sole data, labelled through ValueConverter.
 * A move by the user raises ValueChanged; SetPosition shows an offset set elsewhere without
 * raising it.
 */
namespace dorviVo.App.Views.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OffsetSlider.xaml
    /// </summary>
    public partial class OffsetSlider : UserControl
    {
        private bool mIsSettingPosition;

        public OffsetSlider()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised when the user moves the slider.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Turns the slider's value into the text of its label.
        /// </summary>
        public Func<double, string> ValueConverter { get; set; }

        /// <summary>
        /// Moves the slider to <paramref name="position"/> without raising <see cref="ValueChanged"/>.
        /// </summary>
        public void SetPosition(double position)
        {
            this.mIsSettingPosition = true;
            this.mSlider.Value = position;
            this.mIsSettingPosition = false;
            this.UpdateLabel();
        }

        private void mSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.UpdateLabel();
            if (!this.mIsSettingPosition)
            {
                this.ValueChanged?.Invoke(this, new ValueChangedEventArgs(e.OldValue, e.NewValue));
            }
        }

        private void UpdateLabel()
        {
            if (this.mLabel != null)
            {
                this.mLabel.Text = this.ValueConverter?.Invoke(this.mSlider.Value) ?? string.Empty;
            }
        }
    }
}
