/*
 * Collects device and build details from Unity's SystemInfo, Application and XR APIs plus the
 * app's VRSystemManager. The constructor copies raw values into public fields, and SetVersion can
 * later replace the version. The two getters build display strings on their first call and cache
 * them in private fields, so a change to the XR state after that first call is not reflected.
 */
using PanoramaVideoDemo.VRSystem;
using System;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.Model
{
    public class AppDeviceInfoModel
    {
        public string deviceName;
        public string devicePlatform;
        public string deviceOS;
        public string appVersion;

        private string userReadablePlatform;
        private string fullToString;

        public AppDeviceInfoModel()
        {
            // Values are read once here, and the fields do not follow later device or XR changes.
            // devicePlatform joins two enum names with a space: platform Android and XR system
            // GoogleVR give "Android GoogleVR".
            this.deviceName = SystemInfo.deviceModel;
            this.devicePlatform = string.Format("{0} {1}", Application.platform, VRSystemManager.xrSystem);
            this.deviceOS = SystemInfo.operatingSystem;
            this.appVersion = Application.version;
        }

        public void SetVersion(string newVersionStr)
        {
            // Null, empty or whitespace-only input is ignored, so the version read from
            // Application.version at construction stays in place.
            if (!string.IsNullOrWhiteSpace(newVersionStr))
            {
                this.appVersion = newVersionStr;
            }
        }

        public string GetUserReadablePlatform()
        {
            // A non-empty cached label is returned as is. An empty result is not kept, so it is
            // rebuilt on the next call.
            if (! string.IsNullOrEmpty(userReadablePlatform))
            {
                return userReadablePlatform;
            }

            if (GalvaRio.PlatformSpec.IsEditor())
            {
                // The field is still null here, and string concatenation treats null as empty, so
                // the result is just the platform name, e.g. "WindowsEditor".
                userReadablePlatform += Application.platform;
            }
            else
            {
                //Process platform string for certain VR system
                switch (VRSystemManager.xrSystem)
                {
                    case XRSystemType.NoneVR:
                        {
                            if (! GalvaRio.PlatformSpec.IsMobilePlatform())
                            {
                                userReadablePlatform = GalvaRio.PlatformSpec.GetShortOSName() + " Desktop";
                                break;
                            }

                            userReadablePlatform = GalvaRio.PlatformSpec.GetShortOSName();
                            break;
                        }

                    case XRSystemType.GoogleVR:
                        {
                            if (VRSystemManager.xrHeadDevice == XRHeadDeviceType.Daydream)
                            {
                                userReadablePlatform = "Daydream " + SystemInfo.deviceModel;
                            }
                            else
                            {
                                userReadablePlatform = GalvaRio.PlatformSpec.GetShortOSName() + " " + SystemInfo.deviceModel;
                            }
                            break;
                        }

                    case XRSystemType.Oculus:
                    case XRSystemType.OpenVR:
                    case XRSystemType.WindowsMR:
                        {
                            userReadablePlatform = XRDevice.model;
                            break;
                        }

                    case XRSystemType.PicoVR:
                        {
                            userReadablePlatform = "Pico " + SystemInfo.deviceModel;
                            break;
                        }

                    case XRSystemType.WaveVR:
                        {
                            userReadablePlatform = "WaveVR " + SystemInfo.deviceModel;
                            break;
                        }

                    default:
                        {
                            userReadablePlatform = SystemInfo.deviceModel;
                            break;
                        }
                }
            }

            // A whitespace-only label is replaced by the device model, so each branch ends with
            // that name whenever SystemInfo supplies one.
            if (string.IsNullOrEmpty(userReadablePlatform.Trim()))
            {
                userReadablePlatform = SystemInfo.deviceModel;
            }

            return userReadablePlatform;
        }

        public string GetFullString()
        {
            if (string.IsNullOrEmpty(fullToString))
            {
                // Built only once: five values joined by " _ " in the order platform, device
                // model, OS, XR system and XR device model.
                fullToString = string.Format("{0} _ {1} _ {2} _ {3} _ {4}", Application.platform, SystemInfo.deviceModel, SystemInfo.operatingSystem, VRSystemManager.xrSystem, XRDevice.model);
            }

            return fullToString;
        }
    }
}
