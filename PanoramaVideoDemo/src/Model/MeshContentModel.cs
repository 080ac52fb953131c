/*
 * Holds the runtime placement of one mesh source: which source, a uniform scale, and position and
 * rotation offsets. New instances start at scale 1 with zero offset and rotation; the id
 * constructor only adds the source id.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
	/// <summary>
	/// 对MeshSource的运行时状态管理的数据
	/// </summary>
	public class MeshContentModel
	{
		public int meshSourceId { get; set; }

		public float scaleFactor { get; set; }
		public Vector3 positionOffset { get; set; }
		public Vector3 rotation { get; set; }


		// constructors
		public MeshContentModel()
		{
			scaleFactor = 1;
			positionOffset = Vector3.zero;
			rotation = Vector3.zero;
		}

		public MeshContentModel( int sourceId )
			: this()
		{
			this.meshSourceId = sourceId;
		}
	}
}
