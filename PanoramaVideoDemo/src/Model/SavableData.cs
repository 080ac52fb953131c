/*
 * Base class for data objects that persist themselves as indented JSON at a path each subclass
 * computes. T is the subclass itself, which lets the static LoadData build and return the concrete
 * type. LoadData reads and deserializes the file when it is present. When the file is missing or
 * unreadable, or deserializes to null, it either saves and returns the supplied initial object or
 * returns null. SaveData overwrites the file with the object's current state, and DeleteData
 * removes the file only when it can be opened exclusively.
 */
using System;
using System.IO;

using UnityEngine;
using Newtonsoft.Json;

using GalvaRio.IO;

namespace PanoramaVideoDemo.Model
{
	/// <summary>
	/// 可存储的数据类型， 封装了JSON读写的功能
	/// </summary>
	public abstract class SavableData<T> where T : SavableData<T>, new()
	{
		private int saveCount;

		[JsonIgnore]
		public abstract string filePath { get; }


		// Save and Load methods
		public void SaveData()
		{
			var content = JsonConvert.SerializeObject( this, Formatting.Indented );
			if( AppFeatureOption.LogOptions.SAVEDATA_CONTENT_SAVE )
			{
				Debug.LogFormat( "SavableData.SaveData(), filePath={0}, \r\ncontent={1}",
									this.filePath,
									content.Length < 200 ? content : content.Substring( 0, 200 ) );
			}
			FileManager.Save( content, this.filePath );
		}
		public static T LoadData( bool autoCreateIfNotExist = true )
		{
			// Uses a fresh object, so the path comes from the state set by T's parameterless
			// constructor.
			return LoadData( new T(), autoCreateIfNotExist );
		}
		public static T LoadData( T initialData, bool autoCreateIfNotExist = true )
		{
			T result = initialData;
			bool successed = false;
			// The path is read from initialData. For types whose path depends on fields, such as a
			// scene id, those fields must be set before calling.
			if( FileManager.ExistFile( result.filePath, false ) )
			{
				try
				{
					string text = FileManager.LoadFileText( result.filePath ).Trim();
					// Deserialization replaces result with a new object, leaving initialData
					// untouched so it can be reused below if this step fails.
					result = JsonConvert.DeserializeObject<T>( text );
					if( AppFeatureOption.LogOptions.SAVEDATA_CONTENT_LOAD )
					{
						Debug.LogFormat( "SavableData.LoadData(): {0} data loaded. \r\nText={1} \r\npath={2}",
										typeof( T ).Name, text, result.filePath );
					}
					else
					{
						Debug.LogFormat( "SavableData.LoadData(): {0} data loaded. \r\npath={1}",
										typeof( T ).Name, result.filePath );
					}

					// A file whose content deserializes to null counts as a failure.
					successed = result != null;
				}
				catch( Exception e )
				{
					Debug.LogErrorFormat( "SavableData.LoadData(): {0} data load failed. \r\n Error={1}",
										  typeof( T ).Name, e.Message );
					if( e.InnerException != null )
					{
						Debug.LogErrorFormat( "SavableData.LoadData(): {0} data load failed inner error. \r\n Error={1} innerException={2}",
										  typeof( T ).Name, e.InnerException.Message, e.InnerException.StackTrace );
					}
					successed = false;
				}
			}

			if( !successed )
			{
				if( autoCreateIfNotExist )
				{
					// The caller's object is used here even when deserialization had returned
					// null. It is written to disk so that the next load finds a file.
					result = initialData;
					Debug.LogWarningFormat( "SavableData.LoadData(): {0} data does not exist. Will create a new one", typeof( T ).Name );
					result.SaveData();

					successed = true;
				}
				else
				{
					Debug.LogWarningFormat( "SavableData.LoadData(): {0} data does not exist. Will return null", typeof( T ).Name );
					successed = false;
				}
			}

			if( successed )
			{
				return result;
			}
			else
			{
				return default( T );
			}
		}
		public void DeleteData()
		{
			if( FileManager.ExistFile( this.filePath, false ) )
			{
				bool inUse = false;
				FileStream fs = null;
				try
				{
					// Opening with FileShare.None succeeds only when no other handle holds the
					// file, so inUse set here means the file is free to delete. Exception types
					// other than IOException are not caught.
					fs = File.Open( this.filePath, FileMode.Open, FileAccess.Read, FileShare.None );
					inUse = true;
				}
				catch( IOException )
				{
					Debug.LogWarningFormat( "SavableData.DeleteData(): file in use, can't delete, type= {0}. \r\n path={1}", typeof( T ).Name, this.filePath );
				}
				finally
				{
					// The probe handle is closed here, before the delete below runs.
					fs?.Close();
				}

				if( inUse == true )
				{
					FileManager.DeleteFile( this.filePath );
					Debug.LogFormat( "SavableData.DeleteData(): {0} data deleted. \r\n path={1}", typeof( T ).Name, this.filePath );
				}
			}
		}
	}
}
