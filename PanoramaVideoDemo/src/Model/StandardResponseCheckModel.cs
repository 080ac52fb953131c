/*
 * Holds a response status as a success flag, a numeric code and reason text.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public class StandardResponseCheckModel
    {
        public bool success;
        public int code;
        public string reason;
    }
}
