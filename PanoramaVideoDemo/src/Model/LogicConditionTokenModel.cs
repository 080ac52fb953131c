/*
 * Holds one condition as three strings, with no logic.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public class LogicConditionTokenModel
    {
        public string valName;
        public string operString;
        public string targetValue;
    }
}
