using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Utils;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.App.Models;
using dorviVo.Base;
using dorviVo.Base.Utils;
using dorviVo.Base.FileOperator;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main { get { return SimpleIoc.Default.GetInstance<MainViewModel>(); } }
    }
}
