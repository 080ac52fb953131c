/*
 * Marker with no data, placed on int fields that hold sorting layer IDs.
 */
using UnityEngine;

namespace GalvaRio.ExProperty
{
    public class SortingLayerAttribute : PropertyAttribute
    {
        public SortingLayerAttribute()
        {

        }
    }
}
