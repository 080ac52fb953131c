/*
 * Holds one Unity Input Manager axis entry as plain public fields. The two-argument constructor
 * sets the name and converts a one-based axis id to the zero-based value kept in axis.
 */
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public class InputManagerAxesItem
    {
        public string name = string.Empty;
        public string descriptiveName = string.Empty;
        public string descriptiveNegativeName = string.Empty;
        public string negativeButton = string.Empty;
        public string positiveButton = string.Empty;
        public string altNegativeButton = string.Empty;
        public string altPositiveButton = string.Empty;

        public float gravity;
        public float dead = 0.001f;
        public float sensitivity = 1f;
        public bool snap = false;
        public bool invert = false;
        public int type = 2;
        public int axis = 0;
        public int joyNum = 0;


        public InputManagerAxesItem()
        {

        }
        public InputManagerAxesItem(string newName, int unityAxisId)
        {
            name = newName;
            // Shifts the one-based id down by one, e.g. id 1 is stored as axis 0.
            axis = unityAxisId - 1;
        }

    }
}
