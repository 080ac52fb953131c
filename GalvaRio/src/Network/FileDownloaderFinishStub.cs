using System.Collections;
using UnityEngine;


namespace GalvaRio.Network
{
    /// <summary>
    /// When a file is already downloaded before, this is the stub to replace the downloader usually CachedFileDownloader. That requires network connections.
    /// This class will not fire up any coroutine.
    /// </summary>
    public class FileDownloaderFinishStub : FileDownloader
    {
        public FileDownloaderFinishStub(object keyObj, string _url, string _localPath, string _fileName, MonoBehaviour _context)
            : base(keyObj, _url, _localPath, _fileName, _context)
        {
            // The base constructor runs StartLoad before this body; this class overrides StartLoad
            // with an empty method, so no coroutine or temp file is ever made.
            this.success = this.started = this.finished = true;
            this.progress = 100;
        }

        public override void CancelLoad()
        {
        }

        protected override IEnumerator StatusUpdate()
        {
            yield return null;
        }

        protected override void StartLoad()
        {
        }

        protected override void LoadFinished()
        {
        }
    }
}
