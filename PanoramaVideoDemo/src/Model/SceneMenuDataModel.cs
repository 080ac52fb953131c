/*
 * Menu configuration for a scene. It holds the entries the menu lists, the template, an entry
 * limit, random ordering, hiding of watched entries and an optional end command override. Each
 * MenuElementItemDataModel points at a target scene and carries display text and a cover image
 * media id.
 */
namespace PanoramaVideoDemo.Model
{
	public class SceneMenuDataModel
	{
		public MenuTemplate template { get; set; }
		public MenuElementItemDataModel[] richMenuArray { get; set; }
		public int menuMaxEntry { get; set; }
		public bool isMenuRandom { get; set; }
		public SceneCommandModel endSceneCommandOverride { get; set; }

		public bool menuHideWatched { get; set; }

		public SceneMenuDataModel( MenuElementItemDataModel[] newMenuArray, string templateStr,
									bool isRandom, int maxCount, bool _hideWhenWatched, SceneCommandModel _endSceneCommandOverride = null )
		{
			this.richMenuArray = newMenuArray;
			// The template string is parsed with MenuTemplate.default passed as the fallback
			// value.
			this.template = AppUtility.ParseStringToEnum( templateStr, MenuTemplate.@default );
			this.isMenuRandom = isRandom;
			this.menuMaxEntry = maxCount;

			this.menuHideWatched = _hideWhenWatched;

			// Without an override the property stays null.
			if( _endSceneCommandOverride != null )
			{
				this.endSceneCommandOverride = _endSceneCommandOverride;
			}
		}
	}

	public class MenuElementItemDataModel
	{
		public TargetSceneEntryModel targetSceneEntry { get; set; }
		public string title { get; set; }
		public string subtitle { get; set; }
		public int coverImageMediaId { get; set; }


		// constructors
		public MenuElementItemDataModel()
			: this( 0, string.Empty )
		{

		}
		public MenuElementItemDataModel( int targetSceneId, string menuTitle )
		{
			// A fresh target entry is created for each item, so items never share one; its start
			// time stays 0.
			this.targetSceneEntry = new TargetSceneEntryModel();

			this.targetSceneEntry.targetSceneId = targetSceneId;
			this.title = menuTitle;
		}


		// methods
		public override string ToString()
		{
			return this.targetSceneEntry.targetSceneId.ToString();
		}
	}
}
