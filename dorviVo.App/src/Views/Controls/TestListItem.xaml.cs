/*
 * A Button subclass built from its XAML that adds a single bool dependency property,
 * IsEditIconVisible, which defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace dorviVo.App.Views.Controls
{
    /// <summary>
    /// Interaction logic for TestListItem.xaml
    /// </summary>
    public partial class TestListItem : Button
    {
        public static readonly DependencyProperty IsEditIconVisibleProperty = DependencyProperty.Register(
            nameof(IsEditIconVisible), 
            typeof(bool), 
            typeof(TestListItem), 
            new FrameworkPropertyMetadata(false)
        );

        /// <summary>
        /// The wrapper only calls GetValue and SetValue, so values set by bindings or styles are
        /// read through the same dependency property.
        /// </summary>
        public bool IsEditIconVisible
        {
            get
            {
                return (bool)GetValue(IsEditIconVisibleProperty);
            }
            set
            {
                SetValue(IsEditIconVisibleProperty, value);
            }
        }

        public TestListItem()
        {
            InitializeComponent();
        }
    }
}
