/*
 * A scene to jump to and a start offset in milliseconds, both 0 by default.
 */
namespace PanoramaVideoDemo.Model
{
	public class TargetSceneEntryModel
	{
		public int targetSceneId { get; set; }
		public int targetSceneStartTimeMs { get; set; }
	}
}
