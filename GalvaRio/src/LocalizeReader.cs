/*
 * Serves localised strings through static methods backed by one reader that is created lazily. The
 * first call to any of them builds the reader, which asks a ResourceLoader for the list of
 * available language codes. If that list has entries, the reader makes the first code the default,
 * then creates the default table container and uses it as the current one too. Switching language
 * replaces only the current container; each lookup tries the current container first and falls
 * back to the default one.
 */
using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using GalvaRio.Localization;
using GalvaRio.IO;

namespace GalvaRio
{
    public class LocalizeReader
    {
        /// <summary>
        /// Not readonly: the constructor's loader callback overwrites it with the first listed
        /// code, and later SwitchToDefaultLanguage calls use that value.
        /// </summary>
        private static string DEFAULT_COUNTRY_CODE = "en-US";

        private LocalizeTableContainer defaultLanguageContainer;
        private LocalizeTableContainer usedLanguageContainer;

        private static LocalizeReader instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.LogWarning("Localization not initialized. Will use DEFAULT_COUNTRY_CODE to init.");
                    _instance = new LocalizeReader();
                }
                return _instance;
            }
        }
        private static LocalizeReader _instance;

        /// <summary>
        /// Builds a fresh container from the current default code rather than reusing
        /// defaultLanguageContainer, so the fallback table and the current table become separate
        /// objects.
        /// </summary>
        public static void SwitchToDefaultLanguage()
        {
            instance.usedLanguageContainer = new LocalizeTableContainer(DEFAULT_COUNTRY_CODE);
        }
        public static void SwitchLanguage(string _countryCode)
        {
            instance.usedLanguageContainer = new LocalizeTableContainer(_countryCode);
        }

        private LocalizeReader()
        {
            // Load available languages
            string availableLanPath = GalvaRioUtility.UnityPathCombiner("Localization", "LocalizationList");
            // The container built just below sees the listed code only if this callback has run by
            // then; otherwise it is built with "en-US".
            new ResourceLoader<LocalizationAvailableList>(availableLanPath, (LocalizationAvailableList result) =>
            {
                if (result != null && result.availableLanCodeList.Count > 0)
                {
                    DEFAULT_COUNTRY_CODE = result.availableLanCodeList[0];
                }
            });

            defaultLanguageContainer = new LocalizeTableContainer(DEFAULT_COUNTRY_CODE);
            usedLanguageContainer = defaultLanguageContainer;
        }

        /// <summary>
        /// CultureInfo throws CultureNotFoundException when the current container's code is not a
        /// culture name the runtime knows.
        /// </summary>
        public static CultureInfo GetCultureInfo()
        {
            return new CultureInfo(instance.usedLanguageContainer.countryCode);
        }

        public static string GetString(string key, params string[] args)
        {
            // A result equal to the key counts as a missing entry and is retried in the default
            // table. A key missing from both tables comes back as the key itself, and a
            // translation identical to its key also takes the fallback.
            string result = instance.usedLanguageContainer.GetString(key, args);
            if (result.Equals(key))
            {
                return instance.defaultLanguageContainer.GetString(key, args);
            }
            else
            {
                return result;
            }
        }

        public static string GetStringExtra(string groupName, string key, params string[] args)
        {
            string result = instance.usedLanguageContainer.GetStringExtra(groupName, key, args);
            if (result.Equals(key))
            {
                return instance.defaultLanguageContainer.GetStringExtra(groupName, key, args);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Localization keys named in code; each value is its own name.
        /// </summary>
        public static class LCKeys
        {
            public const string Back = "Back";
            public const string Close_App = "Close_App";
            public const string Error_General = "Error_General";
            public const string Error_Internet_NotAvailable_MissingContent = "Error_Internet_NotAvailable_MissingContent";
            public const string Menu_Download = "Menu_Download";
            public const string Menu_Streaming = "Menu_Streaming";
            public const string OK = "OK";
            public const string PrepareScene_DownloadFile_Notify = "PrepareScene_DownloadFile_Notify";
            public const string PrepareScene_DownloadFile_Notify_WithStreaming = "PrepareScene_DownloadFile_Notify_WithStreaming";
            public const string PrepareScene_DownloadFile_Size = "PrepareScene_DownloadFile_Size";
            public const string PrepareScene_DownloadFile_Size_Calculating = "PrepareScene_DownloadFile_Size_Calculating";
            public const string Try_Again = "Try_Again";
        }
    }
}
