using System;
using UnityEngine;

namespace JallaTor.Common
{
    /// <summary>
    /// Writes to the console and appends each line to the text LoggerUI shows.
    /// </summary>
    public static class Logger
    {
        public static bool DEBUG = false;   // LogMsg is silent while false; errors are always logged

        public static void LogMsg(string msg)
        {
            if (!DEBUG)
                return;
            Debug.Log(msg);
            AppendUI(msg);
        }

        public static void LogError(string msg)
        {
            Debug.LogError(msg);
            AppendUI(msg);
        }

        public static void LogException(Exception e)
        {
            LogException(e, null);
        }

        public static void LogException(Exception e, string msg)
        {
            LogError(string.IsNullOrEmpty(msg) ? e.ToString() : msg + "\n" + e.ToString());
        }

        // The socket and unzip threads log too, hence the lock.
        private static void AppendUI(string msg)
        {
            lock (LoggerUI.StrLogUI)
            {
                LoggerUI.StrLogUI.Append(msg).Append('\n');
            }
        }
    }
}
