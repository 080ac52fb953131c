/*
 * Answers key queries by name using Unity's Input. Each name is converted to a KeyCode the first
 * time it is seen, and the result is cached for later queries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public class UnityKeyInputProcessor : IKeyInputProcessor
    {
        private Dictionary<string, KeyCode> nameCodeBuffer = new Dictionary<string, KeyCode>();

        public bool GetKeyDown(string keyName) { return Input.GetKeyDown(GetKeyCodeFromStr(keyName)); }

        public bool GetKeyHold(string keyName) { return Input.GetKey(GetKeyCodeFromStr(keyName)); }

        public bool GetKeyUp(string keyName) { return Input.GetKeyUp(GetKeyCodeFromStr(keyName)); }

        public KeyCode GetKeyCodeFromStr(string keyName)
        {
            if (nameCodeBuffer.ContainsKey(keyName))
            {
                return nameCodeBuffer[keyName];
            }
            else
            {
                KeyCode code = 0;
                try
                {
                    // Parsing ignores case, so "space" and "Space" both map to KeyCode.Space, but
                    // each spelling gets its own cache entry.
                    code = (KeyCode)Enum.Parse(typeof(KeyCode), keyName, true);
                    nameCodeBuffer.Add(keyName, code);
                }
                catch
                {
                    // An unknown name logs an error and returns KeyCode 0, which is KeyCode.None.
                    // It is not cached, so the parse and the log repeat on every query.
                    Debug.LogError("UnityKeyInputProcessor.GetKeyCodeFromStr(): keyName is not defined in KeyCode. keyName=" + keyName);
                }

                return code;
            }
        }
    }
}
