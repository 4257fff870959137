using System;
using System.Net;
using System.IO;
using System.Threading;

namespace ZaldeZo {
    /// <summary>
    /// Used to perform asynchronous downloads of an HTTP url.
    /// </summary>
    public sealed class StreamDownloader {
        #region " Fields "
        #region " Object references "
        // The base download URL reference.
        private string baseUrl = string.Empty;
        // The events' handlers.
        private EventHandler downloadStarted;
        private EventHandler<TransferProgressEventArgs> downloadProgress;
        private EventHandler downloadAborted;
        private EventHandler<TransferFailedEventArgs> downloadFailed;
        private EventHandler downloadFinished;
        // The downloaded stream.
        private Stream downloadedStream;
        #endregion
        #region " Primitives "
        // Whether the download has been aborted.
        private bool isAborted;
        // The download current timeout.
        private int downloadTimeOut = 10000;
        // The download current start time.
        private DateTime downloadStart = DateTime.MinValue;
        // The request to execute.
        private HttpWebRequest request;
        // Used for waiting purposes.
        private ManualResetEvent requestWaitEvent;
        // The state of the request buffering.
        private DownloadState context;
        // The download status.
        private bool isDownloading;
        // The download UserState.
        private object downloadTag;
        // The download statistics.
        private long downloadByte = 0L;
        private long downloadTotalByte = 0L;
        private int downloadLastProgressTickCount = 0;
        #endregion
        #endregion

        #region " Events "
        /// <summary>
        /// Raised when the download has started.
        /// </summary>
        public event EventHandler DownloadStarted {
            // Adding and removing handlers is lock-free: the delegate is rebuilt and swapped in
            // with CompareExchange, and the loop retries if another thread changed the field in
            // the meantime.
            add { 
				EventHandler downloadStarted = this.downloadStarted;
				EventHandler original;
				do {
					original = downloadStarted;
					EventHandler updated = (EventHandler)Delegate.Combine(original, value);
					downloadStarted = Interlocked.CompareExchange(ref this.downloadStarted, updated, original); 
				} while (downloadStarted != original);
			}
            remove { 
				EventHandler downloadStarted = this.downloadStarted;
				EventHandler original;
				do {
					original = downloadStarted;
					EventHandler updated = (EventHandler)Delegate.Remove(original, value);
					downloadStarted = Interlocked.CompareExchange(ref this.downloadStarted, updated, original); 
				} while (downloadStarted != original);
			}
        }

        /// <summary>
        /// Raised when the download is progressing.
        /// </summary>
        public event EventHandler<TransferProgressEventArgs> DownloadProgress {
            add { 
				EventHandler<TransferProgressEventArgs> downloadProgress = this.downloadProgress;
				EventHandler<TransferProgressEventArgs> original;
				do {
					original = downloadProgress;
					EventHandler<TransferProgressEventArgs> updated = (EventHandler<TransferProgressEventArgs>)Delegate.Combine(original, value);
					downloadProgress = Interlocked.CompareExchange(ref this.downloadProgress, updated, original); 
				} while (downloadProgress != original);
			}
            remove { 
				EventHandler<TransferProgressEventArgs> downloadProgress = this.downloadProgress;
				EventHandler<TransferProgressEventArgs> original;
				do {
					original = downloadProgress;
					EventHandler<TransferProgressEventArgs> updated = (EventHandler<TransferProgressEventArgs>)Delegate.Remove(original, value);
					downloadProgress = Interlocked.CompareExchange(ref this.downloadProgress, updated, original); 
				} while (downloadProgress != original);
			}
        }

        /// <summary>
        /// Raised when the download has been aborted.
        /// </summary>
        public event EventHandler DownloadAborted {
            add { 
				EventHandler downloadAborted = this.downloadAborted;
				EventHandler original;
				do {
					original = downloadAborted;
					EventHandler updated = (EventHandler)Delegate.Combine(original, value);
					downloadAborted = Interlocked.CompareExchange(ref this.downloadAborted, updated, original); 
				} while (downloadAborted != original);
			}
            remove { 
				EventHandler downloadAborted = this.downloadAborted;
				EventHandler original;
				do {
					original = downloadAborted;
					EventHandler updated = (EventHandler)Delegate.Remove(original, value);
					downloadAborted = Interlocked.CompareExchange(ref this.downloadAborted, updated, original); 
				} while (downloadAborted != original);
			}
        }

        /// <summary>
        /// Raised when the download has failed.
        /// </summary>
        public event EventHandler<TransferFailedEventArgs> DownloadFailed {
            add { 
				EventHandler<TransferFailedEventArgs> downloadFailed = this.downloadFailed;
				EventHandler<TransferFailedEventArgs> original;
				do {
					original = downloadFailed;
					EventHandler<TransferFailedEventArgs> updated = (EventHandler<TransferFailedEventArgs>)Delegate.Combine(original, value);
					downloadFailed = Interlocked.CompareExchange(ref this.downloadFailed, updated, original); 
				} while (downloadFailed != original);
			}
            remove { 
				EventHandler<TransferFailedEventArgs> downloadFailed = this.downloadFailed;
				EventHandler<TransferFailedEventArgs> original;
				do {
					original = downloadFailed;
					EventHandler<TransferFailedEventArgs> updated = (EventHandler<TransferFailedEventArgs>)Delegate.Remove(original, value);
					downloadFailed = Interlocked.CompareExchange(ref this.downloadFailed, updated, original); 
				} while (downloadFailed != original);
			}
        }

        /// <summary>
        /// Raised when the download has finished.
        /// </summary>
        public event EventHandler DownloadFinished {
            add { 
				EventHandler downloadFinished = this.downloadFinished;
				EventHandler original;
				do {
					original = downloadFinished;
					EventHandler updated = (EventHandler)Delegate.Combine(original, value);
					downloadFinished = Interlocked.CompareExchange(ref this.downloadFinished, updated, original); 
				} while (downloadFinished != original);
			}
            remove { 
				EventHandler downloadFinished = this.downloadFinished;
				EventHandler original;
				do {
					original = downloadFinished;
					EventHandler updated = (EventHandler)Delegate.Remove(original, value);
					downloadFinished = Interlocked.CompareExchange(ref this.downloadFinished, updated, original); 
				} while (downloadFinished != original);
			}
        }

        /// <summary>
        /// Fires the <b>DownloadStarted</b> event.
        /// </summary>
        /// <param name="sender">Parent object.</param>
        /// <param name="E">Empty arguments.</param>
        private void OnDownloadStarted(object sender, EventArgs E) {
            // The event fires on the thread that raises it: DownloadStarted on the caller's
            // thread, and the other events on a thread-pool I/O thread, so UI handlers must
            // marshal back themselves.
            if (downloadStarted != null) downloadStarted(sender, E);
        }

        /// <summary>
        /// Fires the <b>DownloadProgress</b> event.
        /// </summary>
        /// <param name="sender">Parent object.</param>
        /// <param name="E">Transfer arguments containing current progress.</param>
        private void OnDownloadProgress(object sender, TransferProgressEventArgs E) {
            if (downloadProgress != null) downloadProgress(sender, E);
        }

        /// <summary>
        /// Fires the <b>DownloadAborted</b> event.
        /// </summary>
        /// <param name="sender">Parent object.</param>
        /// <param name="E">Empty arguments.</param>
        private void OnDownloadAborted(object sender, EventArgs E) {
            if (downloadAborted != null) downloadAborted(sender, E);
        }

        /// <summary>
        /// Fires the <b>DownloadFailed</b> event.
        /// </summary>
        /// <param name="sender">Parent object.</param>
        /// <param name="E">Transfer failed arguments including exception details.</param>
        private void OnDownloadFailed(object sender, TransferFailedEventArgs E) {
            if (downloadFailed != null) downloadFailed(sender, E);
        }

        /// <summary>
        /// Fires the <b>DownloadFinished</b> event.
        /// </summary>
        /// <param name="sender">Parent object.</param>
        /// <param name="E">Empty arguments.</param>
        private void OnDownloadFinished(object sender, EventArgs E) {
            if (downloadFinished != null) downloadFinished(sender, E);
        }
        #endregion

        #region " Reader methods "
        /// <summary>
        /// Called when a request has updated its response.
        /// </summary>
        /// <param name="ar">AsyncCallback as a result of response being updated.</param>
        private void DownloadRequestResultUpdated(IAsyncResult ar) {
            // Retrieve the state.
            DownloadState downloadContext = (DownloadState)ar.AsyncState;

            // Try to retrieve the response stream.
            try {
                // Retrieve the response.
                downloadContext.response = (HttpWebResponse)downloadContext.request.EndGetResponse(ar);
                // Retrieve the response stream.
                downloadContext.responseStream = downloadContext.response.GetResponseStream();

                // Begin reading the stream.
                downloadContext.responseStream.BeginRead(downloadContext.data, 0, 16384, DownloadRequestRead, downloadContext);
            } catch (Exception ex) {
                // Retry?
                if (++downloadContext.retry <= 3) {
                    // Retrying calls this same method with the same IAsyncResult, so
                    // EndGetResponse runs again on a result that has already been ended; up to
                    // three extra attempts are made before the failure path runs.
                    DownloadRequestResultUpdated(ar);
                } else {
                    // Set the stream to null if an exception is caught.
                    downloadContext.stream = null;
                    // Cancel the download.
                    downloadContext.request.Abort();
                    // Signal the wait handle.
                    SignalWaitHandle(false);
                    // Call the failed event.
                    OnDownloadFailed(this, new TransferFailedEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// Called when a stream has been read.
        /// </summary>
        /// <param name="ar">AsyncCallback as a result of stream being read.</param>
        private void DownloadRequestRead(IAsyncResult ar) {
            // Read bytes count.
            int bytesRead = 0;

            // Retrieve the state.
            DownloadState downloadContext = (DownloadState)ar.AsyncState;

            // Try to read the stream.
            try {
                // Retrieve the read bytes.
                bytesRead = downloadContext.responseStream.EndRead(ar);

                // Progress is reported only when the server sent a Content-Length; with a length
                // of -1 (for example chunked encoding) CurrentByte and TotalBytes stay at zero for
                // the whole download.
                if ((downloadContext.response) != null && (downloadContext.response.ContentLength >= 0)) {
                    // The count comes from the stream's length, which is updated only after this
                    // check, so it lags one buffer behind the bytes just read.
                    downloadByte = downloadContext.stream.Length;
                    downloadTotalByte = downloadContext.response.ContentLength;

                    // Environment.TickCount wraps around roughly every 24.9 days, but subtracting
                    // two int tick counts still gives the right elapsed time as long as the gap
                    // stays under that span.
                    int tickCount = Environment.TickCount;
                    // Progress events are throttled to at most one every 250 ms, so a fast
                    // download does not raise an event for each 16384-byte block.
                    if ((tickCount - downloadLastProgressTickCount) > 250) {
                        downloadLastProgressTickCount = tickCount;

                        // Calculate the transfer rate.
                        TimeSpan timeSpent = DateTime.Now.Subtract(downloadStart);
                        // This is the average rate since BeginDownload, in bytes per second: for
                        // example 2,000,000 bytes after 4 s gives 500,000. A non-positive elapsed
                        // time gives 0 instead of a division by zero.
                        float transferRate = (timeSpent.Ticks <= 0 ? 0f : (Math.Max(downloadByte / (timeSpent.Ticks / (float)TimeSpan.TicksPerSecond), 0)));

                        // Call the progress event.
                        OnDownloadProgress(this, new TransferProgressEventArgs(downloadByte, downloadTotalByte, transferRate));
                    }
                }

                // A read of zero bytes marks the end of the response stream. This check runs
                // before the abort check, so a download that reaches its end completes even if it
                // was aborted.
                if (bytesRead <= 0) {
                    // Download has finished.
                    DownloadRequestFinished(downloadContext);
                    return;
                }

                // Verify whether the request has been aborted.
                if (downloadContext.aborted) {
                    // Yes, release the connection and signal the wait handle.
                    downloadContext.response.Close();
                    downloadContext.request.Abort();
                    SignalWaitHandle(true);
                    // An abort takes effect only between reads: the last block read is discarded
                    // and no further read is queued, so DownloadFinished is not raised.
                    return;
                }

                // Write the buffered bytes to the stream.
                downloadContext.stream.Write(downloadContext.data, 0, bytesRead);
                // Continue reading.
                downloadContext.responseStream.BeginRead(downloadContext.data, 0, 16384, DownloadRequestRead, downloadContext);
            } catch (Exception ex) {
                // Retry?
                if (++downloadContext.retry <= 3) {
                    // The retry re-enters with the same IAsyncResult, so EndRead is repeated on an
                    // ended read; after three extra attempts the stream is dropped and
                    // DownloadFailed fires.
                    DownloadRequestRead(ar);
                } else {
                    // Set the stream to null if an exception is caught.
                    downloadContext.stream = null;
                    // Cancel the download.
                    downloadContext.request.Abort();
                    // Signal the wait handle.
                    SignalWaitHandle(false);
                    // Call the failed event.
                    OnDownloadFailed(this, new TransferFailedEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// Called when the reading of the stream has finished.
        /// </summary>
        /// <param name="state">Download state.</param>
        private void DownloadRequestFinished(DownloadState state) {
            // Close the connection.
            if ((state.response) != null) state.response.Close();

            // Set the downloaded stream object reference.
            downloadedStream = state.stream;

            // Signal the request wait handle.
            SignalWaitHandle(false);

            // The download is no longer active.
            isDownloading = false;

            // Call the finished event.
            OnDownloadFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Signals the <b>WaitHandle</b> associated with the request.
        /// </summary>
        /// <param name="forceAbort">
        /// <b>true</b> to force the download to abort;
        /// otherwise, <b>false</b>.
        /// </param>
        private void SignalWaitHandle(bool forceAbort) {
            // The download is over, finished, failed or aborted, so another may begin.
            isDownloading = false;
            // Wait handle is instantiated?
            if (requestWaitEvent != null) {
                // This releases a caller blocked in BeginDownload(true); when no wait was
                // requested the handle is null and only the abort handling below applies.
                requestWaitEvent.Set();
            }
            // Is aborting forced?
            if (forceAbort) {
                // The abort path clears the result, so DownloadedStream is null after an abort.
                isAborted = true;
                downloadedStream = null;
                OnDownloadAborted(this, EventArgs.Empty);
            }
        }
        #endregion

        #region " Helper methods "
        /// <summary>
        /// Creates a download request.
        /// </summary>
        /// <param name="uri">URI the request refers to.</param>
        /// <returns>Download request with parameters defined through <paramref name="uri"/>.</returns>
        private HttpWebRequest CreateDownloadRequest(string uri) {
            // Used for temporarily storing the WebRequest object.
            HttpWebRequest request = null;
            // Only used when no request was passed to the constructor; baseUrl must then hold an
            // absolute URI accepted by WebRequest.Create.
            request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = "Elsalor";
            request.Timeout = downloadTimeOut;
            // Turning off keep-alive closes the connection after each download instead of
            // returning it to the pool.
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// Creates a download state.
        /// </summary>
        /// <param name="request">Download request.</param>
        /// <param name="response">Download response.</param>
        /// <returns
        /// >Download state with parameters defined through <paramref name="request"/> and <paramref name="response"/>.</returns>
        private DownloadState CreateDownloadState(HttpWebRequest request, HttpWebResponse response) {
            DownloadState downloadContext = new DownloadState();
            downloadContext.request = request;
            downloadContext.response = response;
            // The retry counter starts at zero and is shared by the response step and every read
            // of this download, so the three retries cover the whole transfer, not each step.
            downloadContext.retry = 0;
            return downloadContext;
        }
        #endregion

        #region " Interface methods "
        /// <summary>
        /// Begins and waits the wanted asynchronous request that will download the stream.
        /// </summary>
        public void BeginDownloadAndWait() {
            BeginDownload(true);
        }

        /// <summary>
        /// Begins the wanted asynchronous request to download the stream.
        /// </summary>
        public void BeginDownload() {
            BeginDownload(false);
        }

        /// <summary>
        /// Begins the wanted asynchronous request to download the stream.
        /// </summary>
        /// <param name="wait"><b>true</b> to await for the downloading to end; otherwise, <b>false</b>.</param>
        public void BeginDownload(bool wait) {
            // Already downloading? 
            if (isDownloading) {
                // One instance handles one download at a time; isDownloading is reset when the
                // download finishes, fails or is aborted.
                throw new Exception("A stream is already being downloaded.");
            }

            // Store the download start time.
            downloadStart = DateTime.Now;
            // Not aborted.
            isAborted = false;

            // Zero the progress counters.
            downloadByte = 0L;
            downloadTotalByte = 0L;

            // Create the handle.
            requestWaitEvent = (wait ? new ManualResetEvent(false) : null);

            // Set the downloading flag.
            isDownloading = true;

            // Create a request.
            HttpWebRequest request = null;

            // Create a response.
            HttpWebResponse response = null;
            // The response local is never assigned here, so the finally block does not close
            // anything; the response is closed in DownloadRequestFinished.
            try {
                // Trigger the started event.
                OnDownloadStarted(this, EventArgs.Empty);

                // Create a request only if one isn't already assigned.
                request = (this.request != null ? this.request : CreateDownloadRequest(baseUrl));

                // Create the state.
                context = CreateDownloadState(request, response);

                // Begin the request.
                try {
                    // Begin downloading the stream. The request's timeout does not apply to an
                    // asynchronous call, so the request is aborted when no response has come by then.
                    IAsyncResult result = request.BeginGetResponse(DownloadRequestResultUpdated, context);
                    ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, delegate(object state, bool timedOut) { if (timedOut) ((HttpWebRequest)state).Abort(); }, request, request.Timeout, true);

                    // Wait until this stream has been downloaded.
                    if (wait) requestWaitEvent.WaitOne();
                } catch (ThreadAbortException) {
                    // If the waiting thread is aborted, any partial result is cleared before the
                    // exception is rethrown.
                    downloadedStream = null;
                    throw;
                }
            } finally {
                if (response != null) response.Close();
            }
        }

        /// <summary>
        /// Aborts an asynchronous request that has begun and is currently downloading.
        /// </summary>
        public void BeginAbort() {
            // Instructs the thread to stop.
            if (context != null) {
                // This only sets a flag; the download stops at the next completed read, and
                // DownloadAborted fires from the callback thread, not here.
                context.aborted = true;
            }
        }
        #endregion

        #region " Properties "
        /// <summary>
        /// Gets a reference to the downloaded stream.
        /// </summary>
        public Stream DownloadedStream {
            get { return downloadedStream; }
        }

        /// <summary>
        /// Gets the current amount of bytes that have been downloaded.
        /// </summary>
        public long CurrentByte {
            get { return downloadByte; }
        }

        /// <summary>
        /// Gets the total amount of bytes to be expected for this stream.
        /// </summary>
        public long TotalBytes {
            get { return downloadTotalByte; }
        }

        /// <summary>
        /// Gets or sets the user state for this request.
        /// </summary>
        public object Tag {
            get { return downloadTag; }
            set { downloadTag = value; }
        }

        /// <summary>
        /// Gets or sets a value that specifies the amount of time a process waits for a download to complete.
        /// </summary>
        public int TimeOut {
            get { return downloadTimeOut; }
            // Negative values are clamped to 0. The value is copied to the request only when this
            // class creates it, so it has no effect on a request passed to the constructor.
            set { downloadTimeOut = Math.Max(0, value); }
        }

        /// <summary>
        /// Gets whether a download is currently under way.
        /// </summary>
        public bool IsDownloading {
            get { return isDownloading; }
        }

        /// <summary>
        /// Gets the source URL from which the downloading is taking place.
        /// </summary>
        public string DownloadUrl {
            get { return baseUrl; }
        }

        /// <summary>
        /// Gets whether a download has been aborted.
        /// </summary>
        public bool Aborted {
            get { return isAborted; }
        }
        #endregion

        #region " Constructor "
        /// <summary>
        /// Initalizes a new instance of the <see cref="StreamDownloader"/> class.
        /// </summary>
        /// <param name="url">URL referring to the resource to be downloaded.</param>
        public StreamDownloader(string url) {
            // Set the base download url.
            baseUrl = url;
        }

        /// <summary>
        /// Initalizes a new instance of the <see cref="StreamDownloader"/> class.
        /// </summary>
        /// <param name="request">Pre-called HttpWebRequest.</param>
        public StreamDownloader(HttpWebRequest request) {
            // Set the request.
            this.request = request;
        }

        #endregion
    }
}
