/*
 * Backs the Settings tab. Each property passes straight through to the lock service, so reads and
 * writes reach the stored settings or the registry with no caching here. The design-time
 * constructor has no service, so it relies on the setters' null checks and supplies its own delay
 * list.
 */
#region Using

using System.Collections.Generic;
using System.Linq;
using DrateLor.Domain;
using DrateLor.Common;

#endregion

namespace DrateLor.Application
{
    public class SettingsViewModel : TabViewModelBase
    {
        private const string header = "Settings";
        private IScreenLockService model;

        #region Properties

        public List<int> LockDelays { get; set; }

        public int SelectedLockDelay
        {
            // Each read goes through the service to ScreenLockSettings, which reopens its XML file
            // on every access.
            get { return model.DelayedLockInSec; }
            set
            {
                // The design time constructor has no service to write to.
                if (model != null)
                    model.DelayedLockInSec = value;
            }
        }

        public LockActionType LockAction
        {
            get 
            { 
                return model.LockAction; }
            set 
            {
                if (model != null)
                    model.LockAction = value;
            }
        }

        public bool StartupOnWindowsStartup
        {
            get { return model.StartupOnWindowsStartup; }
            set { model.StartupOnWindowsStartup = value; }
        }

        #endregion

        public SettingsViewModel() : 
            base(header)
        {
            // Design time constructor
            if (IsInDesignMode)
            {
                LockDelays = new List<int>() { 0, 15 };
                SelectedLockDelay = LockDelays.First();
                LockAction = LockActionType.ScreenLock;
            }
        }

        public SettingsViewModel(IScreenLockService model) : base(header)
        {
            // Run time constructor
            this.model = model;
            // Copies the service's supported delays (0 and 15 seconds from ScreenLockService) into
            // the list offered as LockDelays.
            LockDelays = new List<int>(model.SupportedDelayedLockInSec);
        }
    }
}
