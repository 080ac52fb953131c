/*
 * Describes one media item and turns its per-quality URLs into MediaSourceUrlStruct values, each
 * naming a download, its local file name and the size already known for it. Every lookup goes
 * through the urls map. fileSizes only adds a size, and GetFileName supplies the local name. Group
 * queries fill a HashSet obtained from ObjectPoolSystem through RequestHashSet, and RecycleHashSet
 * clears a set and returns it to that pool. GetAppropriateURL picks a single quality, asking
 * MediaQualityHelperService for another one when the requested quality has no URL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using UnityEngine;

using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Service;


namespace PanoramaVideoDemo.Model
{
	public class MediaSourceData
	{
		public int id { get; set; }
		public string name { get; set; }
		public DateTime createDate { get; set; }

		public MediaSourceType sourceType { get; set; }
		public string sourceSubType { get; set; }

		public MediaViewType viewType { get; set; }
		public MediaStereoType stereoType { get; set; }

		//NOTE: viewParameter 的初始化需要稍后完成。所以此处不做初始化。
		public Dictionary<string, string> viewParameter { get; set; }

		public Dictionary<MediaQualityType, string> urls { get; set; }
		public Dictionary<MediaQualityType, long> fileSizes { get; set; }


		// constructors
		public MediaSourceData()
		{
			// Both maps start empty, so the ContainsKey lookups in the methods below work on a
			// freshly built item.
			this.urls = new Dictionary<MediaQualityType, string>();
			this.fileSizes = new Dictionary<MediaQualityType, long>();
		}

		public MediaSourceData( int _id, MediaSourceType _sourceType, string _fileName,
								MediaViewType _viewType, MediaStereoType _stereoType )
			: this()
		{
			this.id = _id;

			if( !string.IsNullOrEmpty( _fileName ) )
			{
				// Dots become underscores, so "clip.mp4" gives the name "clip_mp4". The suffix
				// added by GetFileName is then the only dot in the local file name.
				this.name = _fileName.Replace( ".", "_" );
			}
			else
			{
				this.name = string.Empty;
			}

			this.sourceType = _sourceType;

			this.viewType = _viewType;
			this.stereoType = _stereoType;
			// Only sphere and cube views get a viewParameter map here; every other view type keeps
			// it null.
			if( _viewType == MediaViewType.sphere || _viewType == MediaViewType.cube )
			{
				this.viewParameter = new Dictionary<string, string>();
			}
		}

		public MediaSourceData( int _id, MediaSourceType _sourceType, string _fileName, DateTime _createDate, string _fileSubType,
								MediaViewType _viewType, MediaStereoType _stereoType )
			: this( _id, _sourceType, _fileName, _viewType, _stereoType )
		{
			// This runs after the five-argument constructor, so the name, the view map and the
			// empty url maps are already in place.
			this.createDate = _createDate;
			this.sourceSubType = _fileSubType;
		}


		// callbacks
		[OnDeserialized]
		public void OnDeserialized( StreamingContext context )
		{
			// JSON carrying "urls": null would leave the map null. Restoring an empty map keeps
			// HasQuality and the URL lookups from failing on it.
			if( this.urls == null )
			{
				this.urls = new Dictionary<MediaQualityType, string>();
			}
		}


		// basic data methods
		public string GetFileName( MediaQualityType targetQuality )
		{
			// The suffix stays null, and so adds nothing to the name, unless a video quality or
			// the fbx subtype below sets it.
			string extraSuffix = null;
			switch( this.sourceType )
			{
				case MediaSourceType.video:
					switch( targetQuality )
					{
						case MediaQualityType.resOrigin:
						case MediaQualityType.res2k:
						case MediaQualityType.res3k:
						case MediaQualityType.res4k:
						case MediaQualityType.resFullHD:
						case MediaQualityType.resHD:
							extraSuffix = ".mp4";
							break;
					}
					break;
			}

			// This is checked after the source type switch, so an fbx subtype replaces any .mp4
			// suffix.
			switch( this.sourceSubType )
			{
				case "fbx":
					extraSuffix = ".fbx";
					break;
			}

			// For example, id 12, name "clip_mp4", a video source and res4k give
			// "12_res4k_clip_mp4.mp4". Raw, or any quality outside the six listed above, gets no
			// suffix.
			return $"{this.id}_{targetQuality}_{this.name}{extraSuffix}";
		}

		public bool HasQuality( MediaQualityType qualityType )
		{
			return this.urls.ContainsKey( qualityType );
		}

		public MediaSourceUrlStruct GetUrlStruct( MediaQualityType targetQuality )
		{
			// A quality with no URL entry yields Empty, whose id is 0 and url empty, so callers
			// can test IsEmpty or IsUrlValid.
			if( !this.urls.ContainsKey( targetQuality ) )
			{
				return MediaSourceUrlStruct.Empty;
			}

			//注意：仅获取本地已经保存的视频大小，不在此处查询远端数据～
			long fileSize = 0;
			if( this.fileSizes.ContainsKey( targetQuality ) )
			{
				fileSize = this.fileSizes[targetQuality];
			}

			return new MediaSourceUrlStruct( this.id, targetQuality, this.urls[targetQuality], this.GetFileName( targetQuality ), fileSize );
		}

		public HashSet<MediaSourceUrlStruct> GetAllSourceKeys()
		{
			// One struct is produced per URL entry, including entries whose URL is empty; the set
			// itself may be reused pooled storage.
			var keyGroup = MediaSourceUrlStruct.RequestHashSet();
			foreach( var item in this.urls )
			{
				long fileSize = this.fileSizes.ContainsKey( item.Key ) ? this.fileSizes[item.Key] : 0;
				keyGroup.Add( new MediaSourceUrlStruct( this.id, item.Key, item.Value, this.GetFileName( item.Key ), fileSize ) );
			}

			return keyGroup;
		}

		public HashSet<MediaSourceUrlStruct> GetAppropriateURLGroup( params MediaQualityType[] qualityTypes )
		{
			var sources = MediaSourceUrlStruct.RequestHashSet();
			foreach( var quality in qualityTypes )
			{
				// Qualities missing from urls are skipped, and entries with null or empty URLs are
				// dropped by IsUrlValid.
				if( this.urls.ContainsKey( quality ) )
				{
					var source = this.GetUrlStruct( quality );
					if( source.IsUrlValid() )
					{
						sources.Add( source );
					}
				}
			}

			// When none of the requested qualities has a usable URL, the raw URL is tried. Asking
			// for res4k and resHD on an item that has only raw returns a one-element set, and an
			// item with neither returns an empty set.
			if( sources.Count <= 0 )
			{
				var source = this.GetUrlStruct( MediaQualityType.raw );
				if( source.IsUrlValid() )
				{
					sources.Add( source );
				}
			}

			return sources;
		}

		public MediaSourceUrlStruct GetAppropriateURL( MediaQualityType customQuality = MediaQualityType.raw )
		{
			// The requested quality is used only when its URL is present and non-empty.
			if( this.urls.ContainsKey( customQuality ) && !string.IsNullOrEmpty( this.urls[customQuality] ) )
			{
				return this.GetUrlStruct( customQuality );
			}
			else
			{
				if( AppFeatureOption.LogOptions.MEDIASOURCE_SELECTION_WARNING )
				{
					Debug.LogWarningFormat( "MediaSourceData.GetAppropriateURL(): Appropriate URL not found, looking for other quality, id={0} selectedType={1}",
											this.id, customQuality );
				}

				// The replacement quality comes from MediaQualityHelperService. If urls lacks that
				// quality too, GetUrlStruct returns Empty.
				return this.GetUrlStruct( MediaQualityHelperService.GetQuality( this, customQuality ) );
			}
		}
	}

	/// <summary>
	/// Immutable key for one downloadable file of a media item. It records which item, which
	/// quality, where to fetch it, the local file name and the size already stored locally, which
	/// is 0 when unknown.
	/// </summary>
	public struct MediaSourceUrlStruct : IEquatable<MediaSourceUrlStruct>
	{
		public readonly int id;
		public readonly MediaQualityType quality;
		public readonly string url;
		public readonly string fileName;
		public readonly long fileSize;

		public MediaSourceUrlStruct( int id, MediaQualityType quality, string url, string fileName, long fileSize )
		{
			this.id = id;
			this.quality = quality;
			this.url = url;
			this.fileName = fileName;
			this.fileSize = fileSize;
		}

		/// <summary>
		/// Sentinel returned for a missing URL: id 0, raw quality, empty strings and size 0.
		/// </summary>
		public static MediaSourceUrlStruct Empty = new MediaSourceUrlStruct( 0, MediaQualityType.raw, string.Empty, string.Empty, 0 );

		public bool IsUrlValid()
		{
			return !string.IsNullOrEmpty( this.url );
		}

		public bool IsEmpty()
		{
			// Only id is tested, so any struct with id 0 counts as empty, whatever its URL.
			return this.id == 0;
		}


		// override methods
		public bool Equals( MediaSourceUrlStruct other ) => ( this.id == other.id ) && ( this.quality == other.quality );
		/// <summary>
		/// Delegates to the typed Equals, so only id and quality decide equality; url, fileName and
		/// fileSize are ignored.
		/// </summary>
		public override bool Equals( object obj ) => ( obj == null ) ? false : ( obj is MediaSourceUrlStruct ) && this.Equals( (MediaSourceUrlStruct)obj );
		public override int GetHashCode() => ( this.id, this.quality, this.url ).GetHashCode();
		public override string ToString()
		{
			return string.Format( "id={0}, quality={1}", this.id, this.quality );
		}


		// 存储池整合相关方法
		public static HashSet<MediaSourceUrlStruct> RequestHashSet()
		{
			// A new set is created when the pool returns null.
			var item = ObjectPoolSystem.RetrieveFromPooling<HashSet<MediaSourceUrlStruct>>();
			if( item == null )
			{
				item = new HashSet<MediaSourceUrlStruct>();
			}

			return item;
		}

		public static void RecycleHashSet( HashSet<MediaSourceUrlStruct> set )
		{
			// The set is cleared before pooling, so the next RequestHashSet caller receives an
			// empty set.
			set.Clear();
			ObjectPoolSystem.AddToPooling( typeof( HashSet<MediaSourceUrlStruct> ), set );
		}
	}
}
