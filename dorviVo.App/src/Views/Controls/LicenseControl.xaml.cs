/*
 * Shows a LicenseContent on a user control through the License dependency property, which defaults
 * to null. The static SetLicense and GetLicense accessors write and read the same property on any
 * UIElement, in the manner of an attached property, though it is registered with Register rather
 * than RegisterAttached.
 */
namespace dorviVo.App.Views.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using dorviVo.Base.Licencing;

    /// <summary>
    /// Interaktionslogik für LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl : UserControl
    {
        public static readonly DependencyProperty LicenseProperty =
            DependencyProperty.Register("License", typeof(LicenseContent), typeof(LicenseControl), new FrameworkPropertyMetadata(null));

        public LicenseControl()
        {
            this.InitializeComponent();
        }

        public LicenseContent License
        {
            get { return (LicenseContent)GetValue(LicenseProperty); }
            set { SetValue(LicenseProperty, value); }
        }

        public static void SetLicense(UIElement element, LicenseContent value)
        {
            element.SetValue(LicenseProperty, value);
        }

        public static LicenseContent GetLicense(UIElement element)
        {
            return (LicenseContent)element.GetValue(LicenseProperty);
        }
    }
}
