/*
 * Decides at startup how much the Unity logger prints, based on install source, a feature switch,
 * the platform and an optional EnableLog.txt in the persistent data folder. PrintDictLog writes a
 * whole dictionary as a single log entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    public static class LogService
    {
        public static void SetLogAvailability()
        {
            //Builds outside the store keep all logs unless on-demand logging is disabled
            if (Application.installMode != ApplicationInstallMode.Store && !AppFeatureOption.LogOptions.DISABLE_LOG_ONDEMAND)
            {
                return;
            }

            // The file's text is read as a boolean switch; without the file, the switch counts as
            // false.
            string enableLogFilePath = Path.Combine(Application.persistentDataPath, "EnableLog.txt");
            bool isEnableLogFileExist = File.Exists(enableLogFilePath);
            bool isLogEnableFileTrue = false;
            if (isEnableLogFileExist)
            {
                // bool.Parse accepts true or false in any letter case with surrounding whitespace,
                // and throws FormatException on any other text.
                isLogEnableFileTrue = bool.Parse(File.ReadAllText(enableLogFilePath));
            }

            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    // In the editor, logs stay full unless the file exists and says false.
                    if (isEnableLogFileExist && !isLogEnableFileTrue)
                    {
                        SetLogToErrorOnly();
                    }
                    break;

                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.Android:
                    //System writeable: Only allow turn debug mode from log.
                    if (!isEnableLogFileExist || !isLogEnableFileTrue)
                    {
                        SetLogToErrorOnly();
                    }
                    break;

                // On iOS the file plays no part, and logging is turned off only for store
                // installs.
                case RuntimePlatform.IPhonePlayer:
                    //Production: Never allow store build to print debug message
                    if (Application.installMode == ApplicationInstallMode.Store)
                    {
                        SetLogDisable();
                    }
                    break;

                default:
                    break;
            }
        }

        private static void SetLogToErrorOnly()
        {
            // The notice is logged before the filter changes so that it still appears. After that,
            // errors and asserts pass while warnings and plain logs are dropped.
            Debug.Log("Log is filtered to assert or above. To show all the logs, please consult Developer.");
            Debug.unityLogger.filterLogType = LogType.Assert;
        }

        private static void SetLogDisable()
        {
            // Logged first, because nothing prints once logEnabled is false.
            Debug.Log("Log is disabled. To show all the logs, please consult Developer.");
            Debug.unityLogger.logEnabled = false;
        }

        public static void PrintDictLog(string logHead, Dictionary<string, string> logOutputDict)
        {
            // Each pair becomes one "key = value" line; an empty dictionary prints the header with
            // nothing after it.
            StringBuilder logBuilder = new StringBuilder();
            foreach (var kvPair in logOutputDict)
            {
                logBuilder.AppendFormat("{0} = {1} \r\n", kvPair.Key, kvPair.Value);
            }
            Debug.LogFormat("{0}: \r\n{1}", logHead, logBuilder);
        }
    }
}
