/*
 * Flags that choose which options and buttons the settings panel shows; every flag starts false.
 */
namespace PanoramaVideoDemo.Model
{
	public class SettingPanelDataModel
	{
		public bool showOptionEnableController { get; set; }
		public bool showOptionEnableDownloadAll { get; set; }
		public bool showOptionEnableAnalytic { get; set; }
		public bool showOptionEnableStreaming { get; set; }
		public bool showButtonDataPolicy { get; set; }
		public bool showButtonCookieNotice { get; set; }
		public bool showButtonImprint { get; set; }
	}
}
