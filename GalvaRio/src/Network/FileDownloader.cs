using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


namespace GalvaRio.Network
{
	/// <summary>
	/// Base class of online or local file downloader.
	/// </summary>
	public abstract class FileDownloader : GalvaRio.IO.ContextLoaderBase
	{
		//  static
		protected const int TIME_OUT_SECOND = 120;
		/// <summary>
		/// Timeouts stay off unless this flag is set; the limit then is 120 seconds without
		/// progress.
		/// </summary>
		protected static bool ENABLE_TIME_OUT = false;

		/// <summary>
		/// Partial downloads carry this suffix until they are moved to the final name, which lets
		/// leftovers be found and deleted.
		/// </summary>
		protected const string TEMPFILE_SUFFIX = ".fishtemp";
		/// <summary>
		/// Keeps one downloader per key, so a repeat request for a key can join the running
		/// download.
		/// </summary>
		private static Dictionary<object, FileDownloader> downloaders = new Dictionary<object, FileDownloader>();

		private static Dictionary<string, string> urlLocalDict = new Dictionary<string, string>();
		private static string importFolder = string.Empty;
		private static bool importDeleteSource = true;

		// common properties
		protected bool addToFileList = false;

		// Properties

		/// <summary>
		/// this is the primary key of the CacheManager's hash table. Use this to determine this object.
		/// </summary>
		public object downloadKey { get; protected set; }
		public string localPath { get; protected set; }
		public string fileName { get; protected set; }
		public string fullFilePath { get { return Path.Combine(this.localPath, this.fileName); } }
		public string tempFilePath { get; protected set; }

		/// <summary>
		/// File download progress rate. From 0 to 100.
		/// </summary>
		public int progress { get; protected set; }

		public override bool isAsync { get { return true; } protected set { } }
        #region Constructor
		protected FileDownloader(object keyObj, string _url, string _localPath, string _fileName, MonoBehaviour _context, bool _addToFileList = false)
			: base(_url, _context)
		{
			if (!GalvaRioUtility.IsUrlValid(_url))
			{
				base.SetError("FileDownloaderBase: url not valid.");
				return;
			}
			this.downloadKey = keyObj;
            this.localPath = _localPath;
            this.fileName = _fileName;
            this.progress = 0;
			this.addToFileList = _addToFileList;

			StartLoad();
		}
        #endregion

        /// <summary>
        /// Preparing files before loading, then invoke progress coroutine.
        /// </summary>
        protected override void StartLoad()
		{
			// this should only run once.
			if (this.started) return;

			// clear useless files.
			ClearTempPath();

			// The progress coroutine starts even when the url is invalid, so LoadFinished still
			// runs for a failed start.
			context.StartCoroutine(ProgressCoroutine());

			if (!GalvaRioUtility.IsUrlValid(url))
			{
				errorMessage = "FileDownloaderBase: url not valid.";

				//abort.
				Debug.LogError("FileDownloaderBase: url is null or empty, download can't start.");
				base.finished = true;
				base.started = true;
				base.success = false;
				return;
			}

			// A suffix is added again and again until the temp name is free, so two downloads of
			// one file never write the same temp file.
			this.tempFilePath = Path.Combine(this.localPath, fileName + TEMPFILE_SUFFIX);
			Directory.CreateDirectory(this.localPath);
			while (GalvaRio.IO.FileManager.ExistFile(this.tempFilePath))
				this.tempFilePath += TEMPFILE_SUFFIX;

			base.started = true;
		}

		/// <summary>
		/// Delete all temporary files in target folder.
		/// </summary>
		private void ClearTempPath()
        {
            DirectoryInfo folder = new DirectoryInfo(this.localPath);
            if (!folder.Exists) return;
            // Matches the file name, anything, then the temp suffix, so only leftovers of this
            // file are deleted.
            FileInfo[] dirtyFiles = folder.GetFiles(fileName + "*" +TEMPFILE_SUFFIX);
            if (dirtyFiles == null || dirtyFiles.Length == 0) return;
            foreach (FileInfo dirtyFile in dirtyFiles)
                dirtyFile.Delete();
        }

        protected override void ContextReplaced()
        {
            // The progress coroutine belonged to the old context, so it is started again on the
            // new one.
            this.context.StartCoroutine(ProgressCoroutine());
        }

		/// <summary>
		/// Different implements of different kind of file downloaders.
		/// </summary>
		protected abstract IEnumerator StatusUpdate();

		/// <summary>
		/// Wait a progress done, then invoke loadfinish.
		/// </summary>
		protected IEnumerator ProgressCoroutine()
		{
			// Wait a frame in case this.StartDownload() didn't finish yet.
			yield return null;

			IEnumerator statusUpdateCoroutine = this.StatusUpdate();
			yield return null;

			// Runs the subclass status routine one step each frame, in this coroutine.
			while (statusUpdateCoroutine.MoveNext())
			{
				yield return null;
			}

			yield return null;
			this.LoadFinished();
		}

		/// <summary>
		/// Check if the file download is complete.
		/// </summary>
		protected override void LoadFinished()
		{
			//Avoid running this more than once.
			if (this.finished) return;

			bool checkSuccess = true;
			// A missing temp file or progress under 100 counts as a failure, and a partial file is
			// deleted.
			if (!GalvaRio.IO.FileManager.ExistFile(this.tempFilePath))
			{
				Debug.LogWarningFormat("FileDownloaderBase: download async failed, downloaded file not exist. \r\nurl={0}", url);
				checkSuccess = false;
			}
			else if (this.progress < 100)
			{
				GalvaRio.IO.FileManager.DeleteFile(this.tempFilePath);
				Debug.LogWarningFormat("FileDownloaderBase: download async failed. file has not finished downloading. \r\nurl={0}", url);
				checkSuccess = false;
			}

			this.success = checkSuccess;

			// Actions
			if (this.success)
			{
				Debug.LogFormat("FileDownloaderBase: download async finished successfully. \r\nurl={0}", url);

				// Any old file is deleted first so the move into the final path does not fail.
				GalvaRio.IO.FileManager.DeleteFile(this.fullFilePath);
				GalvaRio.IO.FileManager.MoveFile(this.tempFilePath, this.fullFilePath);
				if (this.addToFileList)
					CacheManager.AddItem(this.downloadKey, this.fullFilePath);
			}
			else
			{
				GalvaRio.IO.FileManager.DeleteFile(this.tempFilePath);
			}

			this.finished = true;
		}

		// static Manager
		/// <summary>
		/// Should be run when the app start. Retrieve the import url dictionary file.
		/// </summary>
		public static void RetrieveLocalURLDict(string _importFolder, string dictFileName, bool _deleteSource = true)
		{
			importFolder = _importFolder;
			importDeleteSource = _deleteSource;

			string importPath = Path.Combine(_importFolder, dictFileName);
			if (GalvaRio.IO.FileManager.ExistFile(importPath, true))
			{
				Debug.Log("FileDownloadManager: local import url mapping found, will be imported.");
				// The mapping goes from url to a file path relative to the import folder; deleting
				// the source means it is imported only once.
				urlLocalDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(GalvaRio.IO.FileManager.LoadFileText(importPath));
				if (_deleteSource)
					GalvaRio.IO.FileManager.DeleteFile(importPath);

				//size
				Dictionary<string, float> local_urlSizeDict = new Dictionary<string, float>();
				foreach (var key in urlLocalDict.Keys)
				{
					// Every mapped file must exist, or FileInfo.Length throws and stops the
					// import.
					long length = new FileInfo(GetLocalURLFilePath(key)).Length;
					local_urlSizeDict.Add(key, UrlSizeManager.FileSizeLongToFloatMB(length));
				}

				UrlSizeManager.LoadLocalUrlSize(local_urlSizeDict);
			}
			else
			{
				Debug.LogFormat("FileDownloadManager: local import path not found. path={0}", importPath);
			}
		}

		/// <summary>
		/// Get cached file path by url.
		/// </summary>
		public static string GetLocalURLFilePath(string url, bool withPrefix = false)
		{
			if (string.IsNullOrEmpty(url) || !urlLocalDict.ContainsKey(url) || string.IsNullOrEmpty(importFolder))
				return string.Empty;

			string localResult = Path.Combine(importFolder, urlLocalDict[url]);

			if (withPrefix)
				localResult = PlatformSpec.fileProtocol + localResult;

			return localResult;
		}

		/// <summary>
		/// If all provided keys(objects) has been downloaded, return true.
		/// </summary>
		public static bool AreFilesDownloaded(IEnumerable<object> keys)
		{
			// No keys, or only null keys, counts as all downloaded.
			if (keys == null || keys.Count() <= 0)
				return true;

			bool result = true;
			List<object> list = null;

			foreach (var key in keys)
			{
				if(key == null)
                    continue;

				string _filePath = CacheManager.GetCachedFilePath(key);
				if (!GalvaRio.IO.FileManager.ExistFile(_filePath))
				{
					result = false;
				}
				else if (GalvaRio.IO.FileManager.GetFileSize(_filePath) == 0)
                {
					result = false;
					if (list == null)
						list = new List<object>();
					list.Add(key);
				}
			}

			if (list != null)
				CacheManager.RemoveItems(list);

			return result;
		}

		/// <summary>
		/// Provides a static function to create file downloader.
		/// </summary>
		/// <param name="keyObj">Primary key. Normally use url as key.</param>
		/// <param name="url">Downloading url.</param>
		/// <param name="localPath">Local folder path this file will be stored in.</param>
		/// <param name="fileName">Let the downloaded file use a specific file name only.</param>
		/// <param name="context">The context this will run in. If this instance has already exist, its context will be replaced by this. If null, will generate a general context.</param>
		/// <param name="forceRedownload">If the targeted resources is already existed, whether to force a redownload.</param>
		/// <param name="addToFileList">Whether to add the downloaded file to the cache list.</param>
		/// <returns></returns>
		public static FileDownloader CreateFileDownloader(object keyObj, string url, string localPath, string fileName, MonoBehaviour context, bool forceRedownload = false, bool addToFileList = true)
		{
			//If downloaders already contain it
			if (downloaders.ContainsKey(keyObj))
			{
				// A running download is shared and only moves to the new context; a finished one
				// or a forced redownload is cancelled and replaced.
				if (!forceRedownload && !downloaders[keyObj].finished)
				{
					// replace context instead of generating new one.
					downloaders[keyObj].ReplaceContext(context);
					return downloaders[keyObj];
				}
				else
				{
					// abort downloading.
					downloaders[keyObj].CancelLoad();
					downloaders.Remove(keyObj);
				}
			}

			FileDownloader resDownloader;
			List<object> keyList = new List<object>();
			keyList.Add(keyObj);

			// A file already present gives a finished stub instead of downloading again.
			if (FileDownloader.AreFilesDownloaded(keyList) && !forceRedownload)
			{
				// File already exist.
				resDownloader = new FileDownloaderFinishStub(keyObj, url, localPath, fileName, context);
			}
			else if (urlLocalDict.ContainsKey(url))
			{
				// copy this file from local
				resDownloader = new LocalFileDownloader(keyObj, context, GetLocalURLFilePath(url), localPath, url, fileName, importDeleteSource, addToFileList);

				// With source deletion the mapping is used only once, because the copy removes the
				// imported file.
				if (importDeleteSource)
					urlLocalDict.Remove(url);
			}
			else
			{
				// Download from online
				resDownloader = new OnlineFileDownloader(keyObj, url, localPath, fileName, context, addToFileList);
			}

			downloaders[keyObj] = resDownloader;

			return resDownloader;
		}

		/// <summary>
		/// Cancel a file downloading by key(object). This will remove the downloader object from dictionary, and will break the downloading.
		/// </summary>
		/// <param name="keyObj">keyObj is the primary key in downloads dictionary.</param>
		public static void CancelDownload(object keyObj)
		{
			if (keyObj == null)
				return;

			if (downloaders.ContainsKey(keyObj))
			{
				if(!downloaders[keyObj].finished)
				{
					Debug.LogFormat("FileDownloader.CancelDownload() cancel, url={0}", keyObj);
					//stop loading process.
					downloaders[keyObj].CancelLoad();
				}

				// The key is removed even when the download has finished, so the next request
				// builds a new downloader.
				downloaders.Remove(keyObj);
			}
		}

		/// <summary>
		/// Stop all downloading
		/// </summary>
		public static void StopAllDownload()
		{
			Debug.Log("FileDownloader.StopAllDownload() all download should be stopped.");
			foreach (FileDownloader trackerInfo in downloaders.Values)
			{
				if (trackerInfo != null && !trackerInfo.finished)
				{
					trackerInfo.CancelLoad();
				}
			}

			// Only running downloads are cancelled; then all keys are dropped.
			downloaders.Clear();
		}

		/// <summary>
		/// Clear all temp file are failed to delete when downloaded load.
		/// This SHOULD BE CALLED BEFORE APP LOADS.
        /// </summary>
        /// <param name="paths">Folder paths need to be cleared.</param>
		public static void ClearDownloadCache(params string[] paths)
		{
			if (paths == null || paths.Length == 0)
				return;

            foreach(var path in paths)
            {
                if(path != null && System.IO.Directory.Exists(path))
                    foreach (var file in System.IO.Directory.GetFiles(path))
                    {
                        // Deletes every temp file in the folder, whichever download it came from.
                        if (file.EndsWith(TEMPFILE_SUFFIX))
                        {
                            GalvaRio.IO.FileManager.DeleteFile(file);
                        }
                    }
            }
		}
	}
}
