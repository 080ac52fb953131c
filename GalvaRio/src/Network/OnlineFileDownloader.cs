/*
 * Downloads one URL straight into the temp file through a DownloadHandlerFile. The base class then
 * checks the temp file and moves it into place. StartLoad sends the request, and StatusUpdate
 * polls progress and tracks stalls until the request is done. StatusUpdate then records any error
 * and disposes the client. A failed request leaves progress at 0, so the base LoadFinished deletes
 * the temp file and reports failure.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
	/// <summary>
	/// Download single file from a provided Url.
	/// </summary>
	class OnlineFileDownloader : FileDownloader
	{
		private UnityWebRequest client;
		private AsyncOperation operation;
		private int lastProgress = 0;
		/// <summary>
		/// Seconds during which the whole-percent progress has not changed; it is reset whenever
		/// progress moves.
		/// </summary>
		private float timeOutCounting;

		public OnlineFileDownloader(object keyObj, string _url, string _localPath, string _fileName, MonoBehaviour context, bool _addToFileList = false)
			: base(keyObj, _url, _localPath, _fileName, context, _addToFileList) { }

		public override void CancelLoad()
		{
			// A null client means there is nothing to cancel: the request was never created or was
			// already disposed.
			if (this.client == null) return;

			//Make sure dispose after download is finished.
			if (!this.finished)
				this.client.Abort();

			DisposeResource();

			// Marking the load finished makes the base LoadFinished return early, so a cancelled
			// download is never moved into place.
			finished = true;
			GalvaRio.IO.FileManager.DeleteFile(this.tempFilePath);
		}

        protected override void StartLoad()
		{
            base.StartLoad();
			if (finished) return;

			DownloadHandlerFile downloadHandler = new DownloadHandlerFile(this.tempFilePath);
			// An aborted request deletes its partial output instead of leaving the temp file
			// behind.
			downloadHandler.removeFileOnAbort = true;
			this.client = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, downloadHandler, null);

			this.operation = this.client.SendWebRequest();
			// The completed event sets progress to 100 directly, as an addition to the polling in
			// StatusUpdate.
			this.operation.completed += Client_DownloadFinished;
		}

		protected override IEnumerator StatusUpdate()
		{
			bool isTimeOut = false;

			while (this.client != null && !this.client.isDone)
			{
				// progress
				Client_DownloadProgressChanged(this.operation.progress);

				// time out detection. Lag and low transmission speed will be considered as time out.
				if (timeOutCounting > TIME_OUT_SECOND && ENABLE_TIME_OUT)
				{
					// This happens only when timeouts are enabled and progress has stalled for
					// more than TIME_OUT_SECOND (120) seconds of frame time.
					isTimeOut = true;
					break;
				}

				yield return null; //leave safty space.
			}

			yield return null; //leave safty space.

			// record error if any.
			if (isTimeOut)
			{
				Debug.LogErrorFormat("OnlineFileDownloader failed. url={0}\r\nerror= wait time out.", url);
				this.errorMessage = "UnityWebRequest issue: download onhold timeout.";
			}
			else if (this.client == null)
			{
				Debug.LogErrorFormat("OnlineFileDownloader failed. url={0}\r\nerror= client is deleted.", url);
				this.errorMessage = "UnityWebRequest issue: client is deleted, download is aborted.";
			}
			else if (this.client.isHttpError || this.client.isNetworkError)
			{
				Debug.LogErrorFormat("OnlineFileDownloader failed. url={0}\r\nerror={1}", url, this.client.error);
				this.errorMessage = string.Format("UnityWebRequest issue: {0}", this.client.error);
				// Progress is reset to 0 so the base LoadFinished treats the download as failed
				// and deletes the temp file.
				this.progress = 0;
			}
			else if (this.progress < 100)
			{
				Debug.LogWarning("OnlineFileDownloader successful unknown. Client_DownloadFinished not called?");
				// A request that ended without error is treated as complete even if the completed
				// event did not raise progress to 100.
				this.progress = 100;
			}

			yield return null; // leave a safety space.

			// dispose
			DisposeResource();

			yield return null; // leave a safety space.
		}

		private void Client_DownloadProgressChanged(float prog)
		{
			// For example, prog 0.437 gives 43. If the previous poll was also 43, that frame's
			// deltaTime is added to the stall counter; otherwise the counter is reset.
			this.progress = (int)(prog * 100);
			if (this.lastProgress == this.progress)
			{
				timeOutCounting += Time.deltaTime;
				return;
			}

			timeOutCounting = 0;
			this.lastProgress = this.progress;
		}

		private void Client_DownloadFinished(AsyncOperation obj)
		{
			this.progress = 100;
		}

		private void DisposeResource()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}
	}
}
