/*
 * User settings persisted as UserSetting.json in the app's persistent data path. Every public
 * setter stores a new value only when it differs, then calls SettingChanged, which raises
 * OnSettingChangedEventInternal unless edit mode is on. SetEditing(true) mutes these notifications
 * and SetEditing(false) raises one, so a batch of changes yields a single event. SetToDefault and
 * SetValueFromSettingData go through the same setters, and GetMainVersionNumber turns saveVersion
 * into a number for older server data.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace PanoramaVideoDemo.Model.UserData
{
	/// <summary>
	/// 此文件作为某一项EditorData导出的当前全部的参数告知Editor的使用
	/// </summary>
	public class UserSettingData : SavableData<UserSettingData>
	{
		/// <summary>
		/// Private, so it is not written to JSON; while it is true, the setters change values
		/// without notifying.
		/// </summary>
		private bool editMode;
		public event Action OnSettingChangedEventInternal;

		//NOTE: 现在版本信息在UserSetting.json中已经无用，版本管理请到RequestData.json中进行。
		//      为了兼容旧Database.xml，所以保留此saveVersion。
		private string m_saveVersion;
		public string saveVersion
		{
			get
			{
				return this.m_saveVersion;
			}
			set
			{
				// Assigning the same value is a no-op and fires no event; every setter below
				// follows the same rule.
				if( this.m_saveVersion != value )
				{
					this.m_saveVersion = value;
					this.SettingChanged();
				}
			}
		}

		//NOTE: vrModeEnabledAtStart + controllerEnabled = original VRMode
		private bool m_vrModeEnableAtStart;

		private MediaQualityType m_maxVideoType;
		public MediaQualityType maxVideoType
		{
			get
			{
				return this.m_maxVideoType;
			}
			set
			{
				if( this.m_maxVideoType != value )
				{
					this.m_maxVideoType = value;
					this.SettingChanged();
				}
			}
		}

		public bool vrModeEnableAtStart
		{
			get
			{
				return this.m_vrModeEnableAtStart;
			}
			set
			{
				if( this.m_vrModeEnableAtStart != value )
				{
					this.m_vrModeEnableAtStart = value;
					this.SettingChanged();
				}
			}
		}


		private bool m_enableController;
		public bool enableController
		{
			get
			{
				return this.m_enableController;
			}
			set
			{
				if( this.m_enableController != value )
				{
					this.m_enableController = value;
					this.SettingChanged();
				}
			}
		}

		private bool m_enableAnalytic;
		public bool enableAnalytic
		{
			get
			{
				return this.m_enableAnalytic;
			}
			set
			{
				if( this.m_enableAnalytic != value )
				{
					this.m_enableAnalytic = value;
					this.SettingChanged();
				}
			}
		}


		private bool m_enableStreaming;
		public bool enableStreaming
		{
			get
			{
				return this.m_enableStreaming;
			}
			set
			{
				if( this.m_enableStreaming != value )
				{
					this.m_enableStreaming = value;
					this.SettingChanged();
				}
			}
		}

		private MediaQualityType m_streamingQuality;
		public MediaQualityType streamingQuality
		{
			get
			{
				return this.m_streamingQuality;
			}
			set
			{
				if( this.streamingQuality != value )
				{
					this.m_streamingQuality = value;
					this.SettingChanged();
				}
			}
		}



		private bool m_enableDownloadAllMediaAtStart;
		public bool enableDownloadAllMediaAtStart
		{
			get
			{
				return this.m_enableDownloadAllMediaAtStart;
			}
			set
			{
				if( this.m_enableDownloadAllMediaAtStart != value )
				{
					this.m_enableDownloadAllMediaAtStart = value;
					this.SettingChanged();
				}
			}
		}

		private bool m_hubValueInited;
		public bool hubValueInited
		{
			get
			{
				return m_hubValueInited;
			}
			set
			{
				if( this.m_hubValueInited != value )
				{
					this.m_hubValueInited = value;
					this.SettingChanged();
				}
			}
		}



		// properties
		public override string filePath { get { return Path.Combine( Application.persistentDataPath, "UserSetting.json" ); } }


		// methods
		public void SetToDefault()
		{
			// Each assignment here that changes a value sends its own notification unless editing
			// is on.
			this.enableController = true;
			this.enableStreaming = true;
			this.enableAnalytic = false;
			this.streamingQuality = MediaQualityType.resFullHD;
			// With maxVideoType at resHD, streaming quality ends at resHD instead of resFullHD.
			if( this.maxVideoType == MediaQualityType.resHD )
			{
				this.streamingQuality = MediaQualityType.resHD;
			}
			this.enableDownloadAllMediaAtStart = false;
			this.vrModeEnableAtStart = false;

			// saveVersion becomes empty only when it is null, so an existing version string
			// survives a reset.
			if( this.saveVersion == null )
			{
				this.saveVersion = string.Empty;
			}
		}

		public void SetValueFromSettingData( UserSettingData newData )
		{
			this.vrModeEnableAtStart = newData.vrModeEnableAtStart;
			this.enableController = newData.enableController;
			this.enableAnalytic = newData.enableAnalytic;
			this.enableStreaming = newData.enableStreaming;

			this.streamingQuality = newData.streamingQuality;
			// streamingQuality is raised to maxVideoType whenever its enum value is numerically
			// lower. maxVideoType, saveVersion and hubValueInited are not copied from newData.
			if( (int)this.streamingQuality < (int)this.maxVideoType )
			{
				this.streamingQuality = this.maxVideoType;
			}

			this.enableDownloadAllMediaAtStart = newData.enableDownloadAllMediaAtStart;
		}


		//兼容老版本设定!!!!
		//NOTE: 用于兼容老版本服务端数据内容设定
		//      0代表未设置/读取到，应停止使用服务器端数据作为缺省值
		//      其他值代表读取到服务器端存储信息
		public int GetMainVersionNumber()
		{
			// A missing version, or one without a dot, yields 0, meaning no server value was read.
			if( string.IsNullOrEmpty( this.saveVersion ) || !this.saveVersion.Contains( "." ) )
			{
				return 0;
			}

			var splittedVersions = this.saveVersion.Split( '.' );
			// Joins the first two parts: "1.2.3" gives 12 and "10.3" gives 103. A non-numeric part
			// makes int.Parse throw a FormatException.
			return int.Parse( splittedVersions[0] + splittedVersions[1] );
		}


		public void SetEditing( bool newEditMode )
		{
			this.editMode = newEditMode;
			// Leaving edit mode always raises one notification, even if nothing changed.
			if( !this.editMode )
			{
				SettingChanged();
			}
		}

		private void SettingChanged()
		{
			// Skipped while editing; SetEditing(false) sends the deferred notice.
			if( this.editMode )
			{
				return;
			}

			// The null-conditional invoke does nothing when there are no subscribers.
			this.OnSettingChangedEventInternal?.Invoke();
		}
	}
}
