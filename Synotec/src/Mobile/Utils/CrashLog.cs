/*
 * Keeps a single crash report on disk. SetLogPath fixes the file location, and Init builds a
 * header with the app version, provider and user. Write puts that header, the current view and the
 * current presenter in front of the exception text. Read returns the report and Clear deletes it.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using System;
using System.IO;
using Synotec.Mobile.UI;
using Synotec.Mobile.Presenter;
using Synotec.Mobile.Models;
using Synotec.Common.Utils.Http;
using Synotec.Mobile.UI.Pages;
using Newtonsoft.Json;
using Synotec.Common.ServiceModel.Mobile;

namespace Synotec.Mobile.Utils
{
    public static class CrashLog
    {
        /// <summary>
        /// Header used until Init replaces it.
        /// </summary>
        private static string _lastUserPrefix = "{EDATA} \n ";
        private static string _crashLogPath;

        public static void SetLogPath(string logToDir)
        {
            _crashLogPath = $"{logToDir}/CrashLog.txt";
        }

        public static void Init(AppUser lastUser, Provider provider)
        {
            _lastUserPrefix = string.Empty;
            if (lastUser != null)
            {
                _lastUserPrefix = "|" + lastUser.DeviceIdPlain + "|" + lastUser.Id + "|" + lastUser.LastName + "," + lastUser.FirstName;
            }
            if (provider != null)
            {
                _lastUserPrefix = "|" + provider.Id + _lastUserPrefix;
            }
            // With provider 7 and a user, the header becomes "{EDATA|<version>||7|<device>|<user
            // id>|Last,First} \n ". Each piece starts with its own pipe, so two pipes follow the
            // version whenever either piece is present.
            _lastUserPrefix = "{EDATA|" + AppConfig.AppVersion + "|" + _lastUserPrefix + "} \n ";
        }

        public static string Read()
        {
            // Also returns null when no report exists or SetLogPath was never called.
            if (!File.Exists(_crashLogPath))
                return null;

            return File.ReadAllText(_crashLogPath);
        }

        public static void Clear()
        {
            if (File.Exists(_crashLogPath))
                File.Delete(_crashLogPath);
        }

        public static void Write(Exception exc)
        {
            if (exc == null)
                exc = new Exception("Unknown");

            string exString = $"{exc.GetType().Name}: {exc.Message}\n{exc.StackTrace}";
            // Context gathering is best-effort. Any failure here is swallowed so the exception
            // itself is still written.
            try
            {
                if (exc.InnerException != null)
                    exString += "\n   Inner Ex " + $"{exc.InnerException.GetType().Name}: {exc.InnerException.Message}\n   {exc.InnerException.StackTrace}";
                if (AppConfig.Navigation != null)
                {
                    if (AppConfig.Navigation.CurrentView != null)
                        exString = $"CurrentView: {AppConfig.Navigation.CurrentView?.ToString()}\n{exString}";
                    // This is prepended after the view line, so the presenter line ends up first.
                    if (AppConfig.Navigation.CurrentPresenter != null)
                        exString = $"CurrentPR: {AppConfig.Navigation.CurrentPresenter?.ToString()}\n{exString}";
                }
            }
            catch
            {
            }

            exString = _lastUserPrefix + exString;
            // Overwrites the file, so only the most recent crash is kept.
            File.WriteAllText(_crashLogPath, exString);
        }
    }
}
