/*
 * Plain data model for one hotspot, filled from JSON by Newtonsoft. Enum fields carry
 * StringEnumConverter, so they are read and written as their names, not as numbers. Different
 * fields serve different hotspot kinds: scene switching, web links, dialogs with text, audio,
 * video or image, and logic rules. Each field is used only by the kinds that need it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class HotspotData
	{
		/// <summary>
		/// The nested content models are created up front, so they start non-null even when a kind
		/// does not use them.
		/// </summary>
		public HotspotData()
		{
			this.audioContent = new AudioContentModel();
			this.videoContent = new VideoContentModel();
			this.sceneEntry = new TargetSceneEntryModel();
        }

		// Hotspot
		[JsonConverter(typeof(StringEnumConverter))]
		public HotspotType type { get; set; }
		public string label { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public HotspotLabelShowType labelShow { get; set; }
		public int markerIconSourceId { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public HotspotTriggerType markerTrigger { get; set; }
		public bool autoplay { get; set; }

		// Switch Scene
		public TargetSceneEntryModel sceneEntry { get; set; }

		//Web Link
		public string webUrl { get; set; }

		// Style Theme
		[JsonConverter(typeof(StringEnumConverter))]
		public HotspotColorTheme colorTheme { get; set; }

		// Dialog
		public string textTitle { get; set; }
		public string textContent { get; set; }
		public AudioContentModel audioContent { get; set; }
		public VideoContentModel videoContent { get; set; }
		public int imgSourceId { get; set; }

		//UI
		public int contentSize { get; set; }
        /// <summary>
        /// Keyed by event name: HotspotElementBase reads the "showIf" list as conditions that must
        /// all hold before the hotspot is shown.
        /// </summary>
        public Dictionary<string, List<LogicConditionTokenModel>> logicConditionDict { get; set; } = new Dictionary<string, List<LogicConditionTokenModel>>();
        /// <summary>
        /// HotspotElementBase reads the "onActivate" list and runs only its setVar actions.
        /// </summary>
        public Dictionary<string, List<LogicActionModel>> logicActionEventDict { get; set; } = new Dictionary<string, List<LogicActionModel>>();

        // System
        public bool closeAfterPlay { get; set; }
        /// <summary>
        /// When set, activating the content pauses playback, and closing it resumes playback unless
        /// the hotspot taking over also pauses.
        /// </summary>
        public bool pauseVideo { get; set; }
        public bool hideCloseButton { get; set; }
    }
}
