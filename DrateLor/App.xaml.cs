/*
 * Logs every unhandled exception through the Enterprise Library Logger and controls startup so
 * that only one instance runs per session. OnStartup logs the assembly version, runs
 * Boot.Initialize, then takes a named mutex. It ends the process with exit code 0 if
 * initialization throws or if another instance already created the mutex. Only when this instance
 * owns the mutex does base.OnStartup run and the application start normally. OnExit releases that
 * mutex on the way out.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace DrateLor
{
    public partial class App
    {
        /// <summary>
        /// Named mutex created in OnStartup and held until OnExit releases it; it marks this
        /// process as the running instance.
        /// </summary>
        private static Mutex appMutex;

        public App()
        {
            // Four separate exception sources are hooked: any thread in the AppDomain, the UI
            // dispatcher (twice, via the Dispatcher and the Application event), and faulted tasks
            // nobody observed. Handled is never set, so logging does not stop the exception's
            // normal effect.
            AppDomain.CurrentDomain.UnhandledException += CurrentAppDomain_UnhandledException;
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private static void CurrentAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; anything that is not an Exception is skipped
            // without logging.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                LogUnhandledException(exception, "CurrentAppDomain_UnhandledException");
            }
        }

        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogUnhandledException(e.Exception, "Dispatcher_UnhandledException");
        }

        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogUnhandledException(e.Exception, "App_DispatcherUnhandledException");
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogUnhandledException(e.Exception, "TaskScheduler_UnobservedTaskException");
        }

        private static void LogUnhandledException(Exception exception, string description)
        {
            Logger.Write(exception);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Write(new LogEntry
            {
                Message = string.Format("App.OnStartup, version: {0}", Assembly.GetExecutingAssembly().GetName().Version),
                Severity = TraceEventType.Information
            });
	        // Boot.Initialize builds the settings path and the model; if it throws, the error is
	        // logged as Critical and the process exits before any window opens.
	        try
	        {
	            Boot.Initialize();

	        }
	        catch (Exception ex)
	        {
	            Logger.Write(new LogEntry
	            {
	                Message = string.Format("Got an exception in App.OnStartup: {0}", ex.Message),
	                Severity = TraceEventType.Critical
	            });
	            Logger.Write(ex);
	            Environment.Exit(0);
	        }

	        try
	        {
	            bool newMutexWasCreated;
	            // initiallyOwned is true, so the creating process owns the mutex at once. If the
	            // name already exists in the session's Local namespace, newMutexWasCreated is
	            // false and no ownership is granted.
	            appMutex = new Mutex(true, @"Local\Contoso_Screen_Lock", out newMutexWasCreated);
	            
                if (!newMutexWasCreated)
	            {
	                Logger.Write(new LogEntry
	                {
	                    Message = string.Format("Contoso Screen Lock is already running"),
	                    Severity = TraceEventType.Warning
	                });
	                MessageBox.Show("Contoso Screen Lock is already running.");
                    Environment.Exit(0);
	            }
            }
            catch (Exception ex)
            {
                Logger.Write(new LogEntry
                {
                    Message = string.Format("Got an exception in App.OnStartup: {0}", ex.Message),
                    Severity = TraceEventType.Critical
                });
                Logger.Write(ex);
                Environment.Exit(0);
            }

            // A zero timeout never blocks. The thread that created the mutex already owns it, and
            // a mutex is reentrant for its owner, so the wait succeeds for that instance.
            if (appMutex.WaitOne(0, false))
            {
                base.OnStartup(e);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Write(new LogEntry
            {
                Message = "App.OnExit begin",
                Severity = TraceEventType.Information
            });

            // ReleaseMutex must run on the thread that acquired the mutex; OnStartup and OnExit
            // both run on the application's UI thread.
            appMutex.ReleaseMutex();

            Logger.Write(new LogEntry
            {
                Message = "App.OnExit complete",
                Severity = TraceEventType.Information
            });

            base.OnExit(e);
        }
    }
}
