// Stand-in for MaterialDesignThemes' PackIcon (the package is not served here): a plain control
// that shows the name of its Kind as text instead of drawing the icon's glyph.
namespace MaterialDesignThemes.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows the icon named by <see cref="Kind"/>; this stand-in writes the kind's name.
    /// </summary>
    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(PackIconKind.Battery, (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIcon()
        {
            this.Content = this.Kind.ToString();
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
