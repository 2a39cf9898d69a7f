/*
 * Records an error-level log entry: a LogEvent stamped with UTC time is filled with device
 * details, the signed-in user's login fields and optional exception data, then serialized to JSON
 * and sent through the current API adapter. The three Set methods each change and return the same
 * instance, which lets them be nested in one expression. If sending throws, a second adapter
 * pinned to a fixed datacenter sends the same JSON.
 */
using System;
using Pelrevio.MyPasswordApp.Helpers;
using Newtonsoft.Json;
using Pelrevio.MyPasswordApp.Services;
using Xamarin.Essentials;

namespace Pelrevio.MyPasswordApp.Services
{
    public class LogEvent
    {
        public DateTime EventTime;
        public string UserId;
        //Pelrevio specific info
        public string UserEmail;
        public string OrganizationId;
        public string Datacenter;

        public string AppVersion;

        public string OS;
        public string OSVersion;
        public string PhoneType;
        public string Model;
        public string Idiom;
        public string Manufacturer;
        public string Message;
        public string ErrorMessage;
        public string StackTrace;
        public string Method;
        public string Source;

        /// <summary>
        /// The exception object itself goes into the serialized JSON alongside the string fields
        /// copied from it.
        /// </summary>
        public Exception FullException;
    }

    public static class Logger
    {
        public static string WriteLog(string message = "", Exception exception = null)
        {
            // A new GUID per call identifies this entry; it is sent with the log and returned to
            // the caller.
            string ppRequestID = Guid.NewGuid().ToString();
            var logEvent = SetExceptionInfo(SetUserInformation(SetDeviceInfo(new LogEvent() { EventTime = DateTime.UtcNow })), exception);
            logEvent.Message = message;          

            SendLog(logEvent, ppRequestID);
            return ppRequestID;
        }

        private static LogEvent SetExceptionInfo(LogEvent logEvent, Exception exception)
        {
            if (exception == null)
            {
                return logEvent;
            }

            logEvent.StackTrace = exception.StackTrace ?? "";
            logEvent.ErrorMessage = exception.Message ?? "";
            logEvent.Source = exception.Source ?? "";
            // TargetSite is null for an exception that was never thrown, and that case is stored
            // as an empty string.
            logEvent.Method = exception.TargetSite?.ToString() ?? "";
            logEvent.FullException = exception;
            return logEvent;
        }

        private static LogEvent SetDeviceInfo (LogEvent logEvent)
        {
            // The version comes from the current adapter when one exists and reports one,
            // otherwise from AppConstants.Version.
            logEvent.AppVersion = DataStore.CurrentAPIAdapter?.AppVersion?.ToString() ?? AppConstants.Version;
            logEvent.OS = DeviceInfo.Platform.ToString() ?? "";
            logEvent.OSVersion = DeviceInfo.VersionString ?? "";
            logEvent.PhoneType = DeviceInfo.DeviceType.ToString() ?? "";
            logEvent.Model = DeviceInfo.Model ?? "";
            logEvent.Idiom = DeviceInfo.Idiom.ToString() ?? "";
            logEvent.Manufacturer = DeviceInfo.Manufacturer ?? "";
            return logEvent;
        }

        private static LogEvent SetUserInformation(LogEvent logEvent)
        {
            // With no adapter or no login, all four user fields become empty strings instead of
            // null.
            logEvent.UserEmail = DataStore.CurrentAPIAdapter?.UserLogin?.Username ?? "";
            logEvent.UserId = DataStore.CurrentAPIAdapter?.UserLogin?.UserId ?? "";
            logEvent.OrganizationId = DataStore.CurrentAPIAdapter?.UserLogin?.OrganizationId ?? "";
            logEvent.Datacenter = DataStore.CurrentAPIAdapter?.UserLogin?.Datacenter ?? "";
            return logEvent;
        }

        private static void SendLog(LogEvent logEvent, string ppRequestID)
        {
            try
            {
                var logString = JsonConvert.SerializeObject(logEvent);
                // A null CurrentAPIAdapter throws here as well, so the catch block also covers the
                // case of having no adapter at all.
                DataStore.CurrentAPIAdapter.Log("error", logEvent.Message, logString, ppRequestID);
            }
            catch (Exception)
            {
                var logString = JsonConvert.SerializeObject(logEvent);
                //So we failed to log to the selected datacenter, force it to us and try again, keeping the user's own login
                var fallbackAdapter = new APIAdapter(new Models.UserLogin { Datacenter = "us.vaultservice.example", Username = "Unknown User" });
                // This call is outside any try, so a failure here propagates to WriteLog's caller.
                fallbackAdapter.Log("error", logEvent.Message, logString, ppRequestID);
            }
        }
    }
}
