/*
 * List of the recorded tests, with a filter and the way to a new recording; each test is shown by a
 * TestListItem.
 */
namespace dorviVo.App.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TestsView.xaml
    /// </summary>
    public partial class TestsView : UserControl
    {
        public TestsView()
        {
            this.InitializeComponent();
        }
    }
}
