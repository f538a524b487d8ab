/*
 * Debug-only console logging, per-thread timers and assertions. Each method carries a Conditional
 * attribute, so its calls are dropped at compile time unless the caller defines DEBUG or VERBOSE.
 * Output lines start with CoreTime.Now ticks. HackOutput and Output share one static flag: the
 * first HackOutput that prints turns Output off for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Synotec.Mobile.UI;
using Synotec.Common.Utils;
using Synotec.Common;

namespace Synotec.Mobile
{
    public static class DebugUtils
    {

        /// <summary>
        /// key defaults to the calling member's name. The first call that prints also prints a
        /// banner once; later calls print only their message.
        /// </summary>
        [Conditional("DEBUG")]
        public static void HackOutput(object message, bool condition, [CallerMemberName] string key = "")
        {

            #region Precondition Condition

            if (!condition) return;

            #endregion  //Precondition Condition

            #region Setup Message

            string messageStr = string.Format("{0}: {1}: {2}", CoreTime.Now.Ticks, key, message);

            #endregion  //Setup Message

            #region Send Message

            Console.WriteLine(messageStr);

            if (_outputHacksOnly) return;

            _outputHacksOnly = true;
            Console.WriteLine("\n\n!!!--- PERSONAL HACK OUTPUTS COMMENCING ---!!!\n\n");

            #endregion  //Send Message
        }

        /// <summary>
        /// Set once by HackOutput and never cleared; while it is set, Output prints nothing.
        /// </summary>
        private static bool _outputHacksOnly;

        [Conditional("DEBUG")]
        public static void Output(string message, bool condition = true)
        {
            if (_outputHacksOnly) return;

            if (condition)
                Console.WriteLine(string.Format("{0}: {1}", CoreTime.Now.Ticks, message));
        }

        [Conditional("VERBOSE")]
        public static void VerboseOutput(string message, [CallerMemberName] string from = "")
        {
        }

        [Conditional("DEBUG")]
        public static void ThreadTrace(string location)
        {
            try
            {
                String trace = System.Environment.StackTrace;
            }
            catch (Exception e)
            {
                String message = e.Message;
            }
        }

        [Conditional("VERBOSE")]
        public static void VerboseThreadTrace(String location)
        {
        }



        /// <summary>
        /// Because the field is ThreadStatic, each thread gets its own dictionary, created lazily
        /// since the field starts null on every thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Stopwatch> _stopwatches;

        [ThreadStatic]
        private static Dictionary<string, float[]> _logLastFrame;

        [Conditional("DEBUG")]
        public static void StartTimer([CallerMemberName] string key = "")
        {
            if (_stopwatches == null) _stopwatches = new Dictionary<string, Stopwatch>();

            // A timer already running under this key is left alone, so a second start does not
            // reset it.
            if (_stopwatches.ContainsKey(key)) return;

            _stopwatches.Add(key, Stopwatch.StartNew());
        }

        [Conditional("VERBOSE")]
        public static void VerboseStartTimer([CallerMemberName] string key = "")
        {
        }

        [Conditional("DEBUG")]
        public static void StopTimer(string timerPrefix = "", [CallerMemberName] string key = "")
        {
            // Stopping an unknown key, or stopping on a thread that never started a timer, does
            // nothing. The stopwatch is removed so the key can be started again.
            if (_stopwatches == null || !_stopwatches.ContainsKey(key)) return;

            _stopwatches[key].Stop();
            _stopwatches.Remove(key);
        }

        [Conditional("VERBOSE")]
        public static void VerboseStopTimer(string timerPrefix = "", [CallerMemberName] string key = "")
        {
        }



        /// <summary>
        /// Throws a new exception of the type declared in the template argument when the condition is false
        /// </summary>
        [Conditional("DEBUG")]
        public static void IfFalseThenThrow<T>(bool condition, [CallerMemberName] string caller = "")
            where T : System.Exception, new()
        {
            #region Precondition Condition

            // T is built with its parameterless constructor, so the thrown exception carries only
            // its default message.
            if (condition) return;

            #endregion  //Precondition Condition

            throw new T();
        }

        [Conditional("DEBUG")]
        public static void FlexLog(IFlexItem item, string msg)
        {
        }

    }
}
