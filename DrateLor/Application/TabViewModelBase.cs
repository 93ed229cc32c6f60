/*
 * Base for tab view models: an MVVM Light view model with fixed header text.
 */
using GalaSoft.MvvmLight;

namespace DrateLor.Application
{
    public abstract class TabViewModelBase : ViewModelBase
    {
        public string Header { get; private set; }

        public TabViewModelBase(string header)
        {
            Header = header;
        }
    }
}
