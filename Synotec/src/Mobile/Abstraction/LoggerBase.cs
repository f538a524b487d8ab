/*
 * Sends debug and error messages to DeviceEvent logs, filtered by the LogLevel of the current user
 * or of an override user, where a missing user counts as level 0. Every Error overload funnels
 * into the one that takes an object location, which builds the message with GetLogMessage. That
 * message lists the exception type, its location, any loader failures, the exception Data after
 * the current context has added to it, and the stack trace.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using System;
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.Abstraction
{
    public abstract class LoggerBase
    {
        public virtual void Debug(string message, [CallerMemberName]string location = "")
        {
            // Debug output needs level 2 or higher, so with no signed-in user it is dropped.
            var logLevel = AppConfig.User?.LogLevel ?? 0;
            if (logLevel > 1)
            {
                DeviceEvent.DebugLog(location + ": " + message);
            }
        }

        public virtual void Error(string message, AppUser userOverride = null, bool alwaysUploadError = false, [CallerMemberName]string location = "")
        {
            // Wrapping the text in an Exception lets plain messages share the same formatting path
            // as real exceptions.
            var exception = new Exception(message);
            this.Error(location, exception, userOverride, alwaysUploadError);
        }

        public virtual void Error(Exception e, AppUser userOverride = null, bool alwaysUploadError = false, [CallerMemberName]string location = "")
        {
            this.Error(location, e, userOverride, alwaysUploadError);
        }

        public virtual void Error(object errorLocation, Exception e, AppUser userOverride = null, bool alwaysUploadError = false) { 
            var user = userOverride ?? AppConfig.User;
            var logLevel = user?.LogLevel ?? 0;
            // Errors are logged at level 1 and above; alwaysUploadError bypasses the level check,
            // and the chosen user is also passed on with the log entry.
            if (!alwaysUploadError && logLevel < 1)
            {
                return; // Suppress because user dont want it
            }

            DeviceEvent.ErrorLog(GetLogMessage(errorLocation,e), user);
        }

        public void Error(object errorLocation, string message) => this.Error(errorLocation, new Exception(message));

        public string GetLogMessage(object errorLocation, Exception e)
        {
            // For example, an InvalidOperationException from "Save" starts as
            // "System.InvalidOperationException at Save: " followed by its message.
            var message = e.GetType()?.ToString() + " at ";
            if (errorLocation is string)
            {
                message += (string)errorLocation;
            }
            else
            {
                message += errorLocation.GetType().Name;
            }

            message += ": " + e.Message + "\n";

            // A type-load failure wrapped one level deep is also unwrapped, because its
            // LoaderExceptions explain why loading failed.
            var loaderErrEx = e as System.Reflection.ReflectionTypeLoadException;
            if (loaderErrEx == null && e.InnerException != null)
            {
                loaderErrEx = e.InnerException as System.Reflection.ReflectionTypeLoadException;
            }
            if (loaderErrEx != null)
            { // Add extra info on why load failed
                var loaderExceptions = loaderErrEx.LoaderExceptions;
                var s = "ReflectionTypeLoadException.LoaderExceptions: \n";
                foreach (var ex in loaderExceptions)
                {
                    s += "  " + ex.ToLogString() + "\n";
                }
                message += s;
            }

            // The context must add its details to e.Data before the Data section below is written,
            // or they would not appear in this message.
            var errorContext = errorLocation as IErrorContext;
            if (errorContext == null)
            {
                errorContext = AppConfig.Navigation.CurrentPresenter as IErrorContext;
            }
            if (errorContext != null)
            {
                errorContext.AddContextToExceptionData(e);
            }

            // Add Exception DATA
            if (e.Data != null && e.Data.Keys != null && e.Data.Keys.Count > 0)
            {
                message += "--- Data ---------\n";

                foreach (var key in e.Data.Keys)
                    message += (key?.ToString()) + ": " + e.Data[key]?.ToString() + "\n"; ;
            }
            // A stack trace is added only when the exception has one, since an exception that was
            // never thrown has none.
            if (e.StackTrace.HasValue())
            {
                message += "--- StackTrace ---\n";

                message += string.Format("{0}\n", e.StackTrace);
            }
            return message;
        }
    }
}
