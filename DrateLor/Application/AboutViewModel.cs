/*
 * Backs the About tab with the application version and a list of attached device names that
 * follows the service's device collection. The runtime constructor copies the service's names into
 * a collection it owns and subscribes to change events on the service's collection. Each change
 * rebuilds that copy on the WPF dispatcher thread, so the collection the view binds to is only
 * changed on the UI thread.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using DrateLor.Domain;

#endregion

namespace DrateLor.Application
{
    public class AboutViewModel : TabViewModelBase
    {
        private const string header = "About";
        private IScreenLockService model;

        #region Properties

        public ObservableCollection<string> AttachedDevices { get; private set; }

        public string Version { get; private set; }

        #endregion

        public AboutViewModel()
            : base(header)
        {
            // Design time constructor
            if (IsInDesignMode)
            {
                AttachedDevices = new ObservableCollection<string>();
                AttachedDevices.Add("Northwind Biz 2300 Q");
                AttachedDevices.Add("Evolve 40");
                AttachedDevices.Add("Dummy");
                Version = "1.0.0";
            }
        }

        public AboutViewModel(IScreenLockService model)
            : base(header)
        {
            // Run time constructor

            this.model = model;
            // The version of the service's assembly, read once when the tab is built.
            Version = model.Version.ToString();
            AttachedDevices = new ObservableCollection<string>(model.AttachedDevices.ToList());            
            
            // Do not set attached devices directly to model.AttachedDevices. If device is unplugged - then model.AttachedDevices will
            // not raise CollectionChanged and the list displayed in GUI will not be updated
            model.AttachedDevices.CollectionChanged += AttachedDevices_CollectionChanged;
        }

        /// <summary>
        /// Rebuilds the whole list rather than applying e.Action. The service refills its
        /// collection with a Clear and then one Add per device, so two devices raise three events
        /// here, and each event copies the full current list.
        /// </summary>
        private void AttachedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(() => 
                    {
                        AttachedDevices.Clear();                        
                        foreach (var device in model.AttachedDevices)
                        {
                            AttachedDevices.Add(device);
                        }
                    }));
        }
    }
}
