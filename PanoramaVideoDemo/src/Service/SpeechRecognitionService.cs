/*
 * Speech calls that do nothing. The init check always reports false, keyword registration ignores
 * its arguments, and the setup coroutine yields negative infinity once and then ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PanoramaVideoDemo.Service
{
    public static class SpeechRecognitionService
    {
        public static bool VoiceRecogInited()
        {
            return false;
        }

        public static void AddKeywordEvent(string keyWord, UnityAction<string> callBack)
        {
        }

        public static void RemoveKeywordEvent(string keyWord, UnityAction<string> callBack)
        {
        }

        public static IEnumerator<float> InstantiateVoiceRecognition(string langStr)
        {
            yield return float.NegativeInfinity;
        }
    }
}
