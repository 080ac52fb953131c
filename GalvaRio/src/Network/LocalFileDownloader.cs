/*
 * Copies a file from a local source path into the download folder, using the same
 * temp-file-then-move flow as online downloads. The source path travels as the base class's url.
 * StatusUpdate copies one 1 MiB chunk per frame and updates progress. Once StatusUpdate ends, the
 * base LoadFinished moves the temp file into place. The source can optionally be deleted, and the
 * result can optionally be recorded in CacheManager.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using GalvaRio.IO;

namespace GalvaRio.Network
{
	/// <summary>
	/// Copy file from local source, either apk, an external disk, or a local path.
	/// </summary>
	public class LocalFileDownloader : FileDownloader
	{
		private byte[] fileCopyCache;
		bool deleteSource;
		long totalLength;
		long completeLength;
		FileStream destStream;
		FileStream sourceStream;
		string webURL;
		bool addWebUrlToFileList;

		public LocalFileDownloader(object keyObj, MonoBehaviour context, string _localSourceFilePath, string _localTargetFolderPath, string _webURL, string _fileName, bool _deleteSourceFile, bool _addToFileList = false)
			: base(keyObj, _localSourceFilePath, _localTargetFolderPath, _fileName, context)
		{
			// One chunk per frame: a 3.5 MiB source takes four reads with data and a fifth read
			// returning 0 to end the loop.
			this.fileCopyCache = new byte[1024 * 1024];
			this.deleteSource = _deleteSourceFile;

			if(GalvaRioUtility.IsUrlValid(_webURL))
                this.webURL = _webURL.Trim();
            else
                this.webURL = string.Empty;

			this.addWebUrlToFileList = _addToFileList;
		}

        protected override void StartLoad()
        {
			base.StartLoad();
			if (this.finished) return;

			// StartLoad runs from the base constructor, so it may use only what the base has set,
			// here the source path in url.
			totalLength = new FileInfo(url).Length;
			completeLength = 0;
		}

		public override void CancelLoad()
		{
			destStream?.Dispose();
			sourceStream?.Dispose();
			GalvaRio.IO.FileManager.DeleteFile(this.tempFilePath);
		}

		protected override IEnumerator StatusUpdate()
		{
			yield return null; //leave safty space.

			bool canContinue = true;

			// Delete old files
			GalvaRio.IO.FileManager.DeleteFile(this.tempFilePath);

			yield return null;
			new System.IO.FileInfo(this.tempFilePath).Directory.Create();

			yield return null;
			// Both streams are kept in fields so CancelLoad can close them if the copy is
			// interrupted.
			this.destStream = File.Create(this.tempFilePath);
			this.sourceStream = File.OpenRead(this.url);

			while (canContinue)
			{
				canContinue = CopyNext(sourceStream, destStream);
				// For example, after the first chunk of a 3,670,016-byte file, 1048576 / 3670016 *
				// 100 gives 28.
				this.progress = (int)((float)completeLength / totalLength * 100.0f);
				yield return null; //leave safty space.
			}

			// Forced to 100 so the base LoadFinished's progress check accepts the copy.
			this.progress = 100;

			destStream.Flush();
			destStream.Dispose();
			sourceStream.Dispose();

			if (this.deleteSource)
			{
				GalvaRio.IO.FileManager.DeleteFile(this.url);
			}

			yield return null; //leave safty space.
		}

		private bool CopyNext(FileStream sourceStream, FileStream destStream)
		{
			int value = sourceStream.Read(fileCopyCache, 0, fileCopyCache.Length);
			if (value == 0)
				return false;

			//write and then empty.
			destStream.Write(fileCopyCache, 0, value);
			fileCopyCache.Initialize();

			completeLength += value;
			return true;
		}

        protected override void LoadFinished()
        {
            base.LoadFinished();
            // The base constructor is not given the add-to-list flag, so the cache entry is added
            // here instead, and only on success.
            if(this.addWebUrlToFileList && base.success)
				CacheManager.AddItem(downloadKey, this.fullFilePath);
        }
    }
}
