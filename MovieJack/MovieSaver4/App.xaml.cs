/*
 * Starts the WPF application from its own entry point. Exceptions escaping Run are caught and sent
 * to EMExceptionReporter, and so are unhandled exceptions in the app domain.
 */
using System;
using System.Windows;
using Ralbevel.Exceptions;

namespace MovieSaver4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // Registered before the App object exists, so exceptions from any thread, even during
            // construction, still reach the reporter.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            try
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }
        }
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            new EMExceptionReporter(e.ExceptionObject as Exception);
        }
    }
}
