/*
 * Runtime playback state for one video source. New instances do not loop, play at 100 percent
 * volume with spatialized audio and hide controls; the id constructor only adds the source id.
 */
namespace PanoramaVideoDemo.Model
{
	/// <summary>
	/// 对VideoSource的运行时状态管理的数据
	/// </summary>
	public class VideoContentModel
	{
		public int videoSourceId { get; set; }
		public bool videoLoop { get; set; }                 //是否循环播放
		public int videoVolumePercent { get; set; }         //播放音量百分比
		public bool showControl { get; set; }               //是否显示控制界面
		public bool audioSpatialize { get; set; }           //音频空间化处理


		// constructors
		public VideoContentModel()
		{
			this.videoLoop = false;
			this.videoVolumePercent = 100;
			this.audioSpatialize = true;
		}

		public VideoContentModel( int sourceId )
			: this()
		{
			this.videoSourceId = sourceId;
		}
	}
}
