using System;
using System.Collections.Generic;
using System.Globalization;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Store of the logic variables that hotspot conditions read and hotspot actions write.
    /// Permanent (global) keys are saved to LogicSaveData.json in the hub folder and sent to the
    /// server; scene keys live only while their scene is open.
    /// </summary>
    public static class AppLogicCenter
    {
        public static event Action<string> ValueChangedEvent;

        private static Dictionary<string, string> valueDict = new Dictionary<string, string>();
        private static HashSet<string> permanentKeySet = new HashSet<string>();
        private static bool isLocked = false;

        #region Key Management
        /// <summary>
        /// While locked, changes raise no event and nothing is saved or synced.
        /// </summary>
        public static void SetLock(bool shouldLock)
        {
            isLocked = shouldLock;
        }

        public static bool IsKeyExist(string key)
        {
            return valueDict.ContainsKey(key);
        }

        /// <summary>
        /// Adds the key or overwrites its value.
        /// </summary>
        public static void AddKey(string key, string value, bool permanent = false)
        {
            valueDict[key] = value;
            if (permanent)
            {
                permanentKeySet.Add(key);
            }
            OnValueChanged(key);
        }

        public static void RemoveKey(string key)
        {
            if (!valueDict.Remove(key))
            {
                return;
            }
            OnValueChanged(key);
            permanentKeySet.Remove(key);
        }

        public static void ClearAllValues()
        {
            valueDict.Clear();
            permanentKeySet.Clear();
        }
        #endregion Key Management

        #region Logic
        /// <summary>
        /// operation "=" assigns; "+", "-", "*", "/" calculate when both the current value and
        /// the given value are numbers. Anything else is logged and the value is kept.
        /// </summary>
        public static void SetValue(string var, string operation, string value)
        {
            string current;
            valueDict.TryGetValue(var, out current);

            string result;
            double currentNum, valueNum;
            switch (operation)
            {
                case "=":
                    result = value;
                    break;
                case "+":
                case "-":
                case "*":
                case "/":
                    if (!TryParseNumber(current, out currentNum) || !TryParseNumber(value, out valueNum))
                    {
                        Debug.LogWarningFormat("AppLogicCenter.SetValue(): not numbers, value kept. var={0} current={1} operation={2} value={3}", var, current, operation, value);
                        return;
                    }
                    result = Calculate(currentNum, operation, valueNum).ToString(CultureInfo.InvariantCulture);
                    break;
                default:
                    Debug.LogWarningFormat("AppLogicCenter.SetValue(): unknown operation, value kept. var={0} operation={1} value={2}", var, operation, value);
                    return;
            }

            Debug.LogFormat("AppLogicCenter.SetValue(): var={0} {1} -> {2}", var, current, result);
            valueDict[var] = result;
            OnValueChanged(var);
        }

        /// <summary>
        /// "=" / "==" and "!=" compare as text; "&lt;", "&lt;=", "&gt;", "&gt;=" compare as
        /// numbers. A missing variable, a non-number or an unknown operation gives false.
        /// </summary>
        public static bool IsConditionTrue(LogicConditionTokenModel condition)
        {
            string current;
            if (!valueDict.TryGetValue(condition.valName, out current))
            {
                return false;
            }

            switch (condition.operString)
            {
                case "=":
                case "==":
                    return current == condition.targetValue;
                case "!=":
                    return current != condition.targetValue;
            }

            double currentNum, targetNum;
            if (!TryParseNumber(current, out currentNum) || !TryParseNumber(condition.targetValue, out targetNum))
            {
                return false;
            }

            switch (condition.operString)
            {
                case "<":
                    return currentNum < targetNum;
                case "<=":
                    return currentNum <= targetNum;
                case ">":
                    return currentNum > targetNum;
                case ">=":
                    return currentNum >= targetNum;
                default:
                    Debug.LogWarningFormat("AppLogicCenter.IsConditionTrue(): unknown operation={0}, var={1}", condition.operString, condition.valName);
                    return false;
            }
        }

        private static bool TryParseNumber(string str, out double number)
        {
            return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private static double Calculate(double a, string operation, double b)
        {
            switch (operation)
            {
                case "+":
                    return a + b;
                case "-":
                    return a - b;
                case "*":
                    return a * b;
                default:
                    return a / b;
            }
        }

        private static void OnValueChanged(string key)
        {
            if (isLocked)
            {
                return;
            }

            ValueChangedEvent?.Invoke(key);

            if (permanentKeySet.Contains(key))
            {
                SaveLogicLocalData();
            }
        }
        #endregion Logic

        #region Save and Sync
        /// <summary>
        /// Loads the saved permanent values of the hub; the server values win when the server time
        /// is newer than the local save (null cloud = request failed).
        /// </summary>
        public static void LoadLogicExternData(Dictionary<string, string> cloudValueDict, DateTimeOffset serverTime)
        {
            LogicSaveData localData = LogicSaveData.LoadData(false);

            bool useCloud = cloudValueDict != null && (localData == null || serverTime > localData.updatedTime);
            Dictionary<string, string> sourceDict = useCloud ? cloudValueDict : localData?.permanentVariableDict;

            Debug.LogFormat("AppLogicCenter.LoadLogicExternData(): useCloud={0} serverTime={1} localTime={2} count={3}",
                useCloud, serverTime, localData?.updatedTime, sourceDict?.Count ?? 0);

            if (sourceDict == null)
            {
                return;
            }

            foreach (var kv in sourceDict)
            {
                valueDict[kv.Key] = kv.Value;
                permanentKeySet.Add(kv.Key);
            }
        }

        /// <summary>
        /// Writes the permanent keys with the current time, then sends them to the server.
        /// </summary>
        public static void SaveLogicLocalData()
        {
            if (isLocked)
            {
                return;
            }

            LogicSaveData saveData = new LogicSaveData();
            foreach (string key in permanentKeySet)
            {
                string value;
                if (valueDict.TryGetValue(key, out value))
                {
                    saveData.permanentVariableDict[key] = value;
                }
            }
            saveData.SaveData();

            APICommunicationService.SendVariable(APICommunicationService.GetUrl_DeviceVariable(APICommunicationService.GetRootUrl()),
                DataContainer.instance.registryData.registrationCode, saveData,
                (success, response) =>
                {
                    Debug.LogFormat("AppLogicCenter.SaveLogicLocalData(): variables sent. response={0}", response);
                },
                (errorCode, userMsg, techMsg, stackTrace) =>
                {
                    Debug.LogWarningFormat("AppLogicCenter.SaveLogicLocalData(): send failed. code={0} msg={1}", errorCode, techMsg);
                });
        }
        #endregion Save and Sync
    }
}
