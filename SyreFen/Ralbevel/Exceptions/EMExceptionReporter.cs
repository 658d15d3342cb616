using System;
using System.Diagnostics;
using System.Windows;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.Exceptions
{
    /// <summary>
    /// Reports an exception that escaped the application: it is traced and shown to the user.
    /// Reporting never throws.
    /// </summary>
    public class EMExceptionReporter
    {
        public EMExceptionReporter(Exception exception)
        {
            if (exception == null)
                return;

            Exception inner = exception.InnerException ?? exception;
            string text = exception is TypeInitializationException ? inner.ToString() : exception.ToString();
            try
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, text);
            }
            catch (Exception)
            {
                // AppHelper may be what failed: fall back to the plain trace.
                Trace.WriteLine(text, "EMExceptionReporter");
            }

            try
            {
                MessageBox.Show(inner.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                Trace.WriteLine(inner.Message, "EMExceptionReporter");
            }
        }
    }
}
