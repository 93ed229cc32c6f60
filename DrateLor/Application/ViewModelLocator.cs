using GalaSoft.MvvmLight;

namespace DrateLor.Application
{
    public interface IViewModelLocator
    {
        MainViewModel MainViewModel { get; }        
    }

    public class ViewModelLocator : IViewModelLocator
    {
        /// <summary>
        /// Gets the Main property binding in the ViewModel has been enhanced
        /// in order to support design time data displaying. This technique
        /// is described in http://www.galasoft.ch/mvvm
        /// </summary>
        /// <value>
        /// A reference to an instance of the Main.
        /// </value>
        public MainViewModel MainViewModel
        {
            // Each read builds a new MainViewModel. At runtime every instance registers messenger
            // handlers and service events again.
            get
            {
                // isInDesignMode can be used in XAML to create design time data
                bool isInDesignMode = (bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(System.Windows.DependencyObject)).DefaultValue;

                if (isInDesignMode)
                {
                    return new MainViewModel();
                }
                else
                {
                    return new MainViewModel(Boot.Model);
                }
            }
        }
    }
}
