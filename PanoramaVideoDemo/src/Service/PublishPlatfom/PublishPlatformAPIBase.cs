/*
 * Default publisher hooks, virtual so subclasses can override them. The pre-start check reports
 * success at once with an empty message, the exit prompt comes from localized text, and exiting by
 * pressing back several times is off.
 */
using GalvaRio;
using System;
using UnityEngine;

namespace PanoramaVideoDemo.Service.PublishPlatfom
{
    public class PublishPlatformAPIBase
    {
        public virtual void PreStartDetection(MonoBehaviour context, Action<bool, string> callback, params string[] args)
        {
            if (callback != null)
            {
                callback(true, string.Empty);
            }
        }

        public virtual string GetExitAppString()
        {
            return LocalizeReader.GetString("App_Quit_Notify");
        }

        public virtual bool MultiBackExitApp()
        {
            return false;
        }
    }
}
