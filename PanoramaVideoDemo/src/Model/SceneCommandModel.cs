/*
 * Describes a scene command: its type, which is stored in JSON as the enum name, and parameters
 * holding a target scene entry and an audio volume. GetReadableParameter renders the target id and
 * start time for home, back, forward and previous, and an empty string for any other type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace PanoramaVideoDemo.Model
{
	public class SceneCommandParameterModel
	{
		public TargetSceneEntryModel targetSceneEntry { get; set; }
		public int audioVolume { get; set; }


		// constructors
		public SceneCommandParameterModel()
		{
			// The target entry starts non-null, so ToString can read it without a check.
			this.targetSceneEntry = new TargetSceneEntryModel();
		}

		public string ToString( CommandType cType )
		{
			switch( cType )
			{
				case CommandType.home:
				case CommandType.back:
				case CommandType.forward:
				case CommandType.previous:
					return $"id={this.targetSceneEntry.targetSceneId} targetSceneStartTimeMs={this.targetSceneEntry.targetSceneStartTimeMs}";

				default:
					return string.Empty;
			}
		}
	}

	public class SceneCommandModel
	{
		[JsonProperty]
		[JsonConverter( typeof( StringEnumConverter ) )]
		public CommandType type { get; private set; }

		[JsonProperty]
		public SceneCommandParameterModel parameters { get; set; }


		// constructors
		public SceneCommandModel( CommandType _type )
		{
			this.type = _type;
			this.parameters = new SceneCommandParameterModel();
		}

		public string GetReadableParameter()
		{
			return this.parameters.ToString( this.type );
		}
	}
}
