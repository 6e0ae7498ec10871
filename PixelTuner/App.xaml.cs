/*
 * Records unhandled exceptions to a text file. Startup hooks the app-domain event, which covers
 * exceptions on any thread, while the dispatcher handler covers the UI thread. Both pass the
 * exception to HandleException. It walks the inner-exception chain and overwrites
 * LastUnhandledException.txt in the current working directory.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Text;

namespace PixelTuner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The exception is marked handled only after the report is written, so the application
        /// keeps running. If writing fails, the message and any first inner message are shown
        /// instead, and the exception stays unhandled.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                HandleException(e.Exception);
                e.Handled = true;
            }
            catch
            {
                MessageBox.Show(e.Exception.Message + (e.Exception.InnerException != null ? "\n" + e.Exception.InnerException.Message : ""), Application.Current.MainWindow.Title);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception. In that case this is null, the loop in
            // HandleException does not run, and an empty report is written.
            Exception exception = e.ExceptionObject as Exception;
            try
            {
                HandleException(exception);
            }
            catch
            {
            }
        }

        private void HandleException(Exception e)
        {
            StringBuilder report = new StringBuilder();
            Exception ex = e;
            // Each nested exception gets one more leading tab: the outermost message and stack
            // trace have none, the first inner one has one, and its inner one has two.
            int level = 0;
            while (ex != null)
            {
                AppendText(ex.Message, report, level);
                AppendText(ex.StackTrace, report, level);
                ex = ex.InnerException;
                level++;
            }

            File.WriteAllText("./LastUnhandledException.txt", report.ToString());
        }

        private void AppendText(String text, StringBuilder result, int level)
        {
            while (level > 0)
            {
                result.Append("\t");
                level--;
            }
            result.AppendLine(text);
        }
    }
}
