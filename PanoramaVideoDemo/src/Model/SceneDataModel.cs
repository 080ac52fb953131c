/*
 * Persistent record of one scene. It holds the version, playback and download bookkeeping, linked
 * scenes, the media qualities each resource needs, commands and logic variables. Each scene is
 * saved to its own JSON file named by its id and by whether it is the current or the history copy,
 * so both records of one scene can coexist. SetStartEndCommand normalizes the start and end
 * commands and derives loop from the end target. SetFullSize records only the first positive size,
 * and the watch counter is a plain increment and reset.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PanoramaVideoDemo.Model
{
	public class SceneDataModel : SavableData<SceneDataModel>
	{
		[JsonProperty]
		public long version { get; set; }
		[JsonProperty]
		public bool current { get; set; }                                                   //是否为当前scene版本数据，还是history数据
		[JsonProperty]
		public bool userDownloaded { get; set; }                                    //用户手动下载记录
		[JsonProperty]
		public int watchCount { get; set; }

		[JsonProperty]
		public int id { get; set; }
		[JsonProperty]
		public string name { get; set; }
		[JsonProperty]
		public string desc { get; set; }

		[JsonProperty]
		public HashSet<int> linkedScenes { get; set; }
		[JsonProperty]
		public Dictionary<int, HashSet<MediaQualityType>> requiredResourcesDict { get; set; }


		[JsonProperty]
		public float fullSize { get; set; }            //整个场景需要的下载空间
		[JsonProperty]
		public float notDownloadedSize { get; set; }   //尚未下载的部分容量

		[JsonProperty]
		public int mediaSourceId { get; set; }
		[JsonProperty]
		public int mediaAudioSourceId { get; set; }
		[JsonProperty]
		public float defaultOrientation { get; set; }

		[JsonProperty]
		public MediaInteractionDataModel[] mediaInteractions { get; set; }

		[JsonProperty]
		public SceneCommandModel[] commandWithUI { get; set; }
		[JsonProperty]
		public SceneCommandModel startSceneCommand { get; set; }
		[JsonProperty]
		public SceneCommandModel endSceneCommand { get; set; }

		[JsonProperty]
		public Dictionary<string, string> sceneLogicVariable { get; set; }
		[JsonProperty]
		public Dictionary<string, string> customData { get; set; }

		[JsonProperty]
		public bool loop { get; set; }

		/// <summary>
		/// Populate fills in 100 only when reading JSON that lacks the field; an object built by a
		/// constructor starts at 0.
		/// </summary>
		[JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate ), DefaultValue( 100 )]
		public float audioVolume { get; set; }

		/// <summary>
		/// For example, id 7 with current true gives SceneData/Scene_7_True.json under the cache
		/// data root, since a bool formats as True or False.
		/// </summary>
		public override string filePath { get { return System.IO.Path.Combine( GalvaRio.Network.CacheManager.GetDataRootPath(), "SceneData", $"Scene_{this.id}_{this.current}.json" ); } }


		// methods
		public override string ToString()
		{
			return $"id={this.id}, name={this.name}, version={this.version}, current={this.current}, userDownloaded={this.userDownloaded}";
		}


		// constructors
		public SceneDataModel()
		{
			// These collections start empty so AddRequireResource can use them at once;
			// customData, the arrays and the commands stay null until assigned.
			this.linkedScenes = new HashSet<int>();
			this.requiredResourcesDict = new Dictionary<int, HashSet<MediaQualityType>>();

			this.sceneLogicVariable = new Dictionary<string, string>();
		}

		public SceneDataModel( int _id, bool _current )
			: this()
		{
			this.id = _id;
			this.current = _current;
		}

		public SceneDataModel( int _id, string _name )
			: this()
		{
			this.id = _id;
			this.name = _name;
		}


		// methods
		public void AddRequireResource( int resourceId, MediaQualityType newRequiredQuality )
		{
			this.AddRequireResource( resourceId, new MediaQualityType[] { newRequiredQuality } );
		}
		public void AddRequireResource( int resourceId, IEnumerable<MediaQualityType> newRequiredQualities )
		{
			// The first call for a resource creates its set and later calls merge into it, so a
			// repeated quality is stored once.
			if( !this.requiredResourcesDict.ContainsKey( resourceId ) )
			{
				this.requiredResourcesDict.Add( resourceId, new HashSet<MediaQualityType>() );
			}
			this.requiredResourcesDict[resourceId].UnionWith( newRequiredQualities );
		}
		public void RemoveRequiredResource( int resourceId )
		{
			// Removing an id that is not present does nothing.
			if( this.requiredResourcesDict.ContainsKey( resourceId ) )
			{
				this.requiredResourcesDict.Remove( resourceId );
			}
		}

		public void SetStartEndCommand( SceneCommandModel _endSceneCommand = null, SceneCommandModel _startSceneCommand = null )
		{
			// A null argument keeps the existing command, and a none command is created only when
			// there is no command yet.
			if( _startSceneCommand != null )
			{
				this.startSceneCommand = _startSceneCommand;
			}
			else if( this.startSceneCommand == null )
			{
				this.startSceneCommand = new SceneCommandModel( CommandType.none );
			}

			if( _endSceneCommand != null )
			{
				this.endSceneCommand = _endSceneCommand;
			}
			else if( this.endSceneCommand == null )
			{
				this.endSceneCommand = new SceneCommandModel( CommandType.none );
			}

			// Only navigation commands affect loop; every other type leaves it untouched.
			switch( this.endSceneCommand.type )
			{
				case CommandType.forward:
				case CommandType.back:
				case CommandType.previous:
				case CommandType.home:
					// An end command pointing back to this scene becomes none, and the scene loops
					// instead. Scene 5 with forward to 5 ends as none with loop true, forward to 8
					// sets loop false, and target 0 leaves loop unchanged.
					if( this.id == this.endSceneCommand.parameters.targetSceneEntry.targetSceneId )
					{
						this.endSceneCommand = new SceneCommandModel( CommandType.none );
						this.loop = true;
					}
					else if( this.endSceneCommand.parameters.targetSceneEntry.targetSceneId != 0 )
					{
						this.loop = false;
					}
					break;
			}
		}

		public void SetFullSize( float newSize )
		{
			// Sizes of zero or below are ignored.
			if( newSize <= 0 )
			{
				return;
			}

			// Once a positive size is stored it is kept: after SetFullSize(120), a later
			// SetFullSize(200) leaves 120.
			if( this.fullSize > 0 )
			{
				return;
			}

			this.fullSize = newSize;
		}

		public void AddWatchedCount()
		{
			this.watchCount++;
		}

		public void ClearWatchedCount()
		{
			this.watchCount = 0;
		}
	}
}
