/*
 * Describes an interactive item tied to media: a type string, a placement in space, an optional
 * time window and free-form extra data. The typed constructor sets up the placement and the extra
 * data, and SetPhysicData fills in the placement. CreateTimeData adds the time window, which stays
 * null until it is called.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Defines a media-linked event for certain object in time and space ranges.
    /// </summary>
    public class MediaInteractionDataModel
    {
        /// <summary>
        /// The setter is private, but JsonProperty still lets Json.NET fill it when loading. In
        /// code only the typed constructor and SetNewType change it.
        /// </summary>
        [JsonProperty]
        public string miType { get; private set; }

        [JsonProperty()]
        public PhysicData miPhysicData;

        [JsonProperty()]
        public TimeData miTimeData;

        public Dictionary<string, object> miAdditionalData;

        /// <summary>
        /// Leaves every field null. The SetPhysicData overloads write into miPhysicData, so it has
        /// to be assigned first.
        /// </summary>
        public MediaInteractionDataModel()
        {
        }

        public MediaInteractionDataModel(string _type)
        {
            this.miType = _type;

            // Rotation starts as identity because a default Quaternion is all zeros, which is not
            // a valid rotation.
            this.miPhysicData = new PhysicData { rotation = Quaternion.identity };
            this.miAdditionalData = new Dictionary<string, object>();
        }

        /// <summary>
        /// For parse AdditionalData, returned string and object in AdditionalData
        /// </summary>
        public static T GetDataObjFromAdditionalData<T>(Dictionary<string, object> additionalData, string key)
        {
            // A missing key makes the indexer throw KeyNotFoundException, while a key mapped to
            // null yields default(T).
            var targetObj = additionalData[key];
            if (targetObj == null)
            {
                return default(T);
            }

            return AppUtility.JObjectToObject<T>(targetObj);
        }

        public void SetNewType(string _type)
        {
            this.miType = _type;
        }

        /// <summary>
        /// Turns longitude x and latitude y at the given distance into a local position. The
        /// optional rotation defaults to all zeros, not identity.
        /// </summary>
        public void SetPhysicData(Vector2 lonlatPos, Vector3 newSize, float newDis, Quaternion newQuaternion = new Quaternion())
        {
            this.miPhysicData.position = AppUtility.GeoCoordToLocalPosCoord(lonlatPos.x, lonlatPos.y, newDis);
            this.miPhysicData.rotation = newQuaternion;
            this.miPhysicData.size = newSize;
        }

        public void SetPhysicData(Vector3 newPos, Quaternion newRot, Vector3 newSize)
        {
            this.miPhysicData.position = newPos;
            this.miPhysicData.rotation = newRot;
            this.miPhysicData.size = newSize;
        }

        public void CreateTimeData(int startMs, int endMs, bool isRelated = false)
        {
            //Init class and set time data
            this.miTimeData = new TimeData { startTimeMS = startMs, endTimeMS = endMs, isRelatedTime = isRelated };

            this.miTimeData.AutoSetDuration();
        }

        public override string ToString()
        {
            return this.miType;
        }

        public class PhysicData
        {
            public Vector3 position;
            public Vector3 size;
            public Quaternion rotation;
        }

        public class TimeData
        {
            public int startTimeMS;

            public int endTimeMS;

            public int durationMS;

            public bool isRelatedTime;

            public void AutoSetDuration()
            {
                // Example: start 2000 and end 5000 give 3000, and an end before the start is
                // clamped to 0.
                this.durationMS = this.endTimeMS - this.startTimeMS;

                if (this.durationMS < 0)
                {
                    this.durationMS = 0;
                }
            }
        }
    }
}
