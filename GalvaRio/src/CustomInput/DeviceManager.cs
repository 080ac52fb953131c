/*
 * Hands out integer ids to input devices by appending them to a static list, so an id is the
 * device's index and is never reused. Removing a device sets its slot to null instead of shrinking
 * the list, which keeps later ids pointing at the right devices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public static class DeviceManager
    {
        static List<InputDevice> deviceList = new List<InputDevice>();

        public static int RequestDeviceId(InputDevice newDevice)
        {
            int i = deviceList.Count;
            deviceList.Add(newDevice);
            return i;
        }

        public static InputDevice GetDeviceById(int targetId)
        {
            InputDevice device = deviceList[targetId];
            if (null == device)
            { Debug.LogErrorFormat("DeviceManager.GetDeviceById() this device is null! Maybe already destoryed? id={0}", targetId); }
            return device;
        }

        public static void RemoveDeviceById(int targetId)
        {
            deviceList[targetId] = null;
        }
    }
}
