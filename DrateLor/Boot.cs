/*
 * Builds the application's object graph. It puts the settings file under the roaming AppData
 * folder and creates the lock action, the settings and the device service. From these it creates
 * the ScreenLockService exposed as the static Model. Initialize must run before Model is read;
 * App.OnStartup calls it first.
 */
using System;
using System.IO;
using DrateLor.Application;
using DrateLor.Domain;
using JabraHidTelephonyApi;

namespace DrateLor
{
    public class Boot
    {
        private static IScreenLockAction screenLockAction;
        private static IScreenLockSettings screenLockSettings;
        private static IDeviceService deviceService;

        public static IScreenLockService Model { get; private set; }

        public static IViewModelLocator ViewModelLocator
        {
            get
            {
                // Looks up the "Locator" resource from the running Application; FindResource
                // throws if the key is missing.
                return (ViewModelLocator)System.Windows.Application.Current.FindResource("Locator");
            }
        }

        public static void Initialize()
        {
            const string settingsFilePath = @"Contoso\Screen Lock\Screen Lock.xml";
            var validSettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), settingsFilePath);
            // Creates every missing parent folder and does nothing if they already exist, so the
            // settings file can be written on first run.
            Directory.CreateDirectory(Path.GetDirectoryName(validSettingsFilePath));

            screenLockAction = new ScreenLockAction();
            screenLockSettings = new ScreenLockSettings(validSettingsFilePath);
            deviceService = ServiceFactory.CreateDeviceService();
            Model = new ScreenLockService(screenLockAction, screenLockSettings, deviceService);
        }
    }
}
