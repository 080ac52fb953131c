/*
 * Holds one language's string tables: a base key-to-text dictionary and optional named extra
 * groups, all parsed from JSON in a LocalizationAsset loaded from Localization/<countryCode>. The
 * constructor starts the load, and LoadStringFinish fills the tables when the asset arrives; until
 * then lookups find nothing. Both lookups log an error and return the key itself when the group or
 * key is missing. They apply string.Format only when arguments are given.
 */
using UnityEngine;
using System.Collections.Generic;
using GalvaRio.IO;

namespace GalvaRio.Localization
{

    public class LocalizeTableContainer
    {
        public string countryCode { get; private set; }

        Dictionary<string, string> localizationBaseAsset;

        Dictionary<string, Dictionary<string, string>> extraLocalizationAsset;
        public LocalizeTableContainer(string _countryCode)
        {
            countryCode = _countryCode;
            // Starts empty so GetString can run before the asset has loaded and fall back to the
            // key instead of throwing.
            localizationBaseAsset = new Dictionary<string, string>();
            new ResourceLoader<LocalizationAsset>(GalvaRioUtility.UnityPathCombiner("Localization", countryCode), LoadStringFinish);
        }

        void LoadStringFinish(LocalizationAsset asset)
        {
            if (null == asset)
            {
                Debug.LogErrorFormat("LocalizeTableContainer Load String table failed!! countryCode={0}", countryCode);
                // On failure the base table stays empty and the extra groups stay null, so every
                // lookup returns its key.
                return;
            }
            var jsonString = asset.baseText.text;
            // The base text must be a single JSON object with string values, such as {"ok":"OK"}.
            localizationBaseAsset = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);

            if (null != asset.extraText && asset.extraText.Length > 0)
            {
                extraLocalizationAsset = new Dictionary<string, Dictionary<string, string>>();
                for (int i = 0; i < asset.extraText.Length; i++)
                {
                    var strExtra = asset.extraText[i].text;
                    // Headers pair with texts by index, so extraTextHeader needs at least as many
                    // entries as extraText. A repeated header makes Add throw.
                    extraLocalizationAsset.Add(asset.extraTextHeader[i], Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strExtra));

                }
            }
            Debug.LogFormat("LocalizeTableContainer String table created. countryCode={0}", countryCode);
        }

        public string GetString(string key, params string[] args)
        {
            if (localizationBaseAsset.ContainsKey(key))
            {
                if (null == args || args.Length == 0)
                {
                    // Without arguments the stored text is returned unchanged, so braces in it are
                    // not treated as placeholders.
                    return localizationBaseAsset[key];
                }
                else
                {
                    // For example, "Score {0}" with "5" gives "Score 5".
                    return string.Format(localizationBaseAsset[key], args);
                }
            }

            Debug.LogErrorFormat("LocalizeTableContainer GetString key not found. code={0} key={1}", countryCode, key);
            // Returning the key puts the untranslated key on screen instead of an empty string.
            return key;
        }

        public string GetStringExtra(string groupName, string key, params string[] args)
        {
            if (null == extraLocalizationAsset || false == extraLocalizationAsset.ContainsKey(groupName))
            {
                Debug.LogErrorFormat("LocalizeTableContainer GetStringExtra groupName not found. code={0} groupName={1}", countryCode, groupName);
                return key;
            }

            if (extraLocalizationAsset[groupName].ContainsKey(key))
            {
                if (null == args || args.Length == 0)
                {
                    return extraLocalizationAsset[groupName][key];
                }
                else
                {
                    return string.Format(extraLocalizationAsset[groupName][key], args);
                }
            }

            Debug.LogErrorFormat("LocalizeTableContainer GetStringExtra key not found. code={0} key={1} group={2}", countryCode, key, groupName);
            return key;
        }

    }
}
