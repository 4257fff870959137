using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZaldeZo
{
    /// <summary>
    /// Photos found in local folders. Files are loaded on several threads until MaximumPhotos are
    /// held, or until MaximumLoadingTime has passed once MinimumPhotos are held; the files not
    /// reached wait in a queue that the queue processor loads later. In Full mode the colour of
    /// every photo is also added to the shared pieces map.
    /// </summary>
    public sealed class LocalRepository : MultiThreadedObject, IPhotoRepository
    {
        private RepositorySettings settings;

        private List<IPhoto> photos = new List<IPhoto>();

        /// <summary>
        /// Files still to load, each with its flag telling whether the criteria are skipped.
        /// </summary>
        private List<KeyValuePair<string, bool>> queue = new List<KeyValuePair<string, bool>>();

        private Timer queueTimer;

        private int loadingStartMS;

        /// <summary>
        /// Milliseconds between InitializeQueueProcessor and the loading of the queued files.
        /// </summary>
        public int QueueProcessingDueTime;

        public QueueProcessingMode QueueProcessingMode;

        public LocalRepository(RepositorySettings settings) : base(true)
        {
            this.settings = settings;
        }

        public IPiecesMap PiecesMap
        {
            get { return CoreConfigurationManager.GetPiecesMap(); }
        }

        /// <summary>
        /// Loads the files of the given types found in the folders; missing folders are skipped.
        /// With skipCriteria the files are taken without checking the settings' criteria.
        /// </summary>
        public void AddFromPaths(string[] paths, string[] types, bool includeSubFolders, bool skipCriteria)
        {
            List<KeyValuePair<string, bool>> files = new List<KeyValuePair<string, bool>>();
            foreach (string path in paths)
            {
                foreach (string file in Files.ListFilesRaw(path, types, includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    files.Add(new KeyValuePair<string, bool>(file, skipCriteria));
                }
            }
            this.Load(files);
        }

        public void AddFromPath(string path, string[] types, bool includeSubFolders, bool skipCriteria)
        {
            this.AddFromPaths(new string[] { path }, types, includeSubFolders, skipCriteria);
        }

        /// <summary>
        /// Starts, or restarts, the timer that loads the queued files after QueueProcessingDueTime.
        /// </summary>
        public void InitializeQueueProcessor()
        {
            if (this.queueTimer != null)
            {
                this.queueTimer.Dispose();
            }
            this.queueTimer = new Timer(this.ProcessQueue, null, this.QueueProcessingDueTime, Timeout.Infinite);
        }

        private void ProcessQueue(object state)
        {
            List<KeyValuePair<string, bool>> files;
            lock (this.queue)
            {
                files = new List<KeyValuePair<string, bool>>(this.queue);
                this.queue.Clear();
            }
            this.Load(files);
            // A round ends with the loading time; in Backlog mode the files left wait another due
            // time.
            if (this.QueueProcessingMode == QueueProcessingMode.Backlog && this.queue.Count > 0)
            {
                this.InitializeQueueProcessor();
            }
        }

        /// <summary>
        /// Loads the files on one thread per processor and waits for them.
        /// </summary>
        private void Load(List<KeyValuePair<string, bool>> files)
        {
            this.loadingStartMS = Environment.TickCount;
            this.BeginProcess(files, Environment.ProcessorCount, true);
        }

        /// <summary>
        /// Thread n takes the files n, n + threads, n + 2 * threads...
        /// </summary>
        protected override object GenerateThreadData(GlobalData globalData, int threadId)
        {
            List<KeyValuePair<string, bool>> files = (List<KeyValuePair<string, bool>>)globalData.Data;
            List<KeyValuePair<string, bool>> share = new List<KeyValuePair<string, bool>>();
            for (int i = threadId; i < files.Count; i += globalData.TotalThreads)
            {
                share.Add(files[i]);
            }
            return share;
        }

        protected override void ProcessThread(GlobalData globalData, ThreadData threadData)
        {
            List<KeyValuePair<string, bool>> share = (List<KeyValuePair<string, bool>>)threadData.Data;
            for (int i = 0; i < share.Count; i++)
            {
                // Once the loading time is over and the minimum is reached, the rest is queued.
                if (globalData.Aborted || this.Count >= this.settings.MaximumPhotos ||
                    (Environment.TickCount - this.loadingStartMS > this.settings.MaximumLoadingTime && this.Count >= this.settings.MinimumPhotos))
                {
                    lock (this.queue)
                    {
                        this.queue.AddRange(share.GetRange(i, share.Count - i));
                    }
                    return;
                }
                this.LoadFile(share[i].Key, share[i].Value);
                threadData.Progress = (float)(i + 1) / share.Count;
            }
        }

        /// <summary>
        /// A file that fails a criterion or cannot be read is left out.
        /// </summary>
        private void LoadFile(string file, bool skipCriteria)
        {
            try
            {
                if (!skipCriteria && this.settings.Criterias != null)
                {
                    foreach (IRepositoryCriteria criteria in this.settings.Criterias)
                    {
                        if (!criteria.Check(file))
                        {
                            return;
                        }
                    }
                }
                IPhoto photo = this.settings.PhotoFactory.GetPhoto(file);
                if (this.settings.Mode == RepositoryMode.Full)
                {
                    this.PiecesMap.AddPiece(this.settings.StatsFactory.ComputePhotoColor(photo), photo);
                    // The colour is cached by the statistics factory, so the bitmap can go.
                    photo.Release();
                }
                lock (this.photos)
                {
                    this.photos.Add(photo);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Also stops the queue processor.
        /// </summary>
        public override bool AbortProcess(bool softAbort)
        {
            if (this.queueTimer != null)
            {
                this.queueTimer.Dispose();
                this.queueTimer = null;
            }
            return base.AbortProcess(softAbort);
        }

        #region IList<IPhoto>

        public IPhoto this[int index]
        {
            get { return this.photos[index]; }
            set { this.photos[index] = value; }
        }

        public int Count
        {
            get { return this.photos.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(IPhoto item)
        {
            return this.photos.IndexOf(item);
        }

        public void Insert(int index, IPhoto item)
        {
            this.photos.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this.photos.RemoveAt(index);
        }

        public void Add(IPhoto item)
        {
            this.photos.Add(item);
        }

        /// <summary>
        /// Empties the photos and the queue.
        /// </summary>
        public void Clear()
        {
            this.photos.Clear();
            lock (this.queue)
            {
                this.queue.Clear();
            }
        }

        public bool Contains(IPhoto item)
        {
            return this.photos.Contains(item);
        }

        public void CopyTo(IPhoto[] array, int arrayIndex)
        {
            this.photos.CopyTo(array, arrayIndex);
        }

        public bool Remove(IPhoto item)
        {
            return this.photos.Remove(item);
        }

        public IEnumerator<IPhoto> GetEnumerator()
        {
            return this.photos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.photos.GetEnumerator();
        }

        #endregion
    }
}
