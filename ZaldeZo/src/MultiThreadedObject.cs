using System;
using System.Threading;
using System.Diagnostics;

namespace ZaldeZo
{
	/// <summary>
	/// Base for splitting one computation across worker threads. Subclasses supply per-thread data
	/// and the work loop; this class starts the threads, times the run, reports progress and
	/// signals the end once every thread has returned.
	/// </summary>
	public abstract class MultiThreadedObject
	{
		/// <summary>Occurs just before the process has started.
		/// </summary>
		public event EventHandler ProcessStarted;

		/// <summary>Called just before the process is started.
		/// </summary>
		private void OnProcessStarted(object o, EventArgs e)
		{
			// The field is read twice, so a handler removed on another thread between the check
			// and the call can leave it null here.
			if (ProcessStarted != null)
				ProcessStarted(o, e);
		}

		/// <summary>Occurs when all the processing threads have finished and the process has completed.
		/// </summary>
		public event EventHandler<ProcessEndedEventArgs> ProcessEnded;
		/// <summary>Called when the process has finished.
		/// </summary>
		private void OnProcessEnded(object o, ProcessEndedEventArgs e)
		{
			if (ProcessEnded != null)
				ProcessEnded(o, e);
		}

		/// <summary>Occurs when progress was made on the process.
		/// </summary>
		public event EventHandler<ProgressEventArgs> Progress;

		/// <summary>Called to report changes in porcess progress.
		/// </summary>
		private void OnProgress(object o, ProgressEventArgs e)
		{
			if (Progress != null)
				Progress(o, e);
		}


		/// <summary>True if the process is currently running, false otherwise.
		/// </summary>
		private bool processing;

		/// <summary>Total number of threads that have finished processing.
		/// </summary>
		private int finishedThreads;

		/// <summary>To wait for the process to finish.
		/// </summary>
		private AutoResetEvent stopEvent;

		/// <summary>Global reference to all the processing threads.
		/// </summary>
		private Thread[] threads;

		/// <summary>Global reference to all the threads datas.
		/// </summary>
		private ThreadData[] threadDatas;

		/// <summary>Global data passed to all the threads. This data is checked
		/// for aborts at regular intervals.
		/// </summary>
		private GlobalData globalData;

		/// <summary>
		/// The stop event starts unsignalled, so a wait before any process has begun blocks until
		/// BeginProcess or AbortProcess sets it.
		/// </summary>
		public MultiThreadedObject(bool reportProgress)
		{
			this.stopEvent = new AutoResetEvent(false);
			this.reportProgress = reportProgress;
		}

		/// <summary>Timer that periodically reports on the progress of the process.
		/// </summary>
		private Timer progressTimer;

		/// <summary>True if the object should track and report its progress.
		/// </summary>
		private bool reportProgress;

		/// <summary>Time that the process was started at.
		/// </summary>
		private int startTimeMS;

		/// <summary>The amount of time that the last process called in BeginProcess has taken, in milliseconds.
		/// </summary>
		private int elapsedTimeMS;

        /// <summary>Only called once for each running thread to initialize the underlying data.
        /// </summary>
        /// <param name="globalData">A reference to the global process data.</param>
        /// <param name="threadId">The ID of the processing thread that this method is being called for.</param>
        /// <returns>A data item that will be set in the ProcessThread method.</returns>
		protected abstract object GenerateThreadData(GlobalData globalData, int threadId);

		/// <summary>Called to process the individual threads, looping
		/// while globalData.Aborted is equal to false and until all computations are done.
		/// </summary>
		/// <param name="globalData">The global data passed to the BeginProcess method.</param>
		/// <param name="threadData">The thread/worker data, used to distinguish and work on individual threads.</param>
		protected abstract void ProcessThread(GlobalData globalData, ThreadData threadData);

		/// <summary>Returns the amount of time that the last process called in BeginProcess has taken, in milliseconds.
		/// </summary>
		public int LastElapsedTimeMS
		{
			get { return elapsedTimeMS; }
		}

        /// <summary>Starts a new set of threads for processing, with an event listener to catch process events. 
        /// Any process already running is aborted first.
        /// </summary>
		public void BeginProcess(object globalData, int totalThreads)
		{
			BeginProcess(globalData, totalThreads, false);
		}

		/// <summary>Starts a new set of threads for processing, with an event listener to catch process events. 
		/// Any process already running is aborted first.
		/// </summary>
		/// <param name="globalData">The globally-accessible data for all the processing threads.</param>
		/// <param name="totalThreads">The number of threads to use to process the image.</param>
		/// <param name="wait">Set this to true if you want the call to block until the process terminates. Set this to false otherwise.</param>
		public void BeginProcess(object globalData, int totalThreads, bool wait)
		{
			// Clears any earlier run first, because the thread, counter and timer fields below are
			// shared and would otherwise be overwritten while old threads still use them.
			AbortProcess();														// make sure no other processing is taking place... if there is, abort it

			lock (this)															// mark that process has just started
			{
				processing = true;												// process has just started, so mark it as so
				startTimeMS = Environment.TickCount;							// set the initialization time of the process

				// Raised while holding the lock on this, so a handler that waits on another thread
				// needing the same lock will deadlock.
				OnProcessStarted(this, EventArgs.Empty);
			}

			try																	// try starting the multi-threaded process
			{
				// Cleared here because AbortProcess sets it; without this a waiting caller would
				// return at once on a stale signal.
				stopEvent.Reset();												// reset event that indicates when the process is finished

				InitializeProcess(globalData);									// manually initialize process, used by the inheriting class to setup before the start

				this.globalData = new GlobalData();
				// The caller's data is wrapped in a fresh GlobalData each run, so an abort flag
				// set on the previous run does not carry over.
				this.globalData.SetData(globalData);
				this.globalData.SetTotalThreads(totalThreads);

				finishedThreads = 0;
				threads = new Thread[totalThreads];

				for (int a = 0; a < totalThreads; a++)							// go through all processing threads
				{
					// All threads are created before any starts, so the threads array is complete
					// before the first one can finish and count itself.
					threads[a] = new Thread(delegate(object o)					// create new thread to process image data
					{
						object[] datas = o as object[];
						GlobalData gd = datas[0] as GlobalData;
						ThreadData td = datas[1] as ThreadData;
						
						// Exceptions from ProcessThread are swallowed unless a debugger is
						// attached, so a failing thread still counts as finished and the process
						// still ends.
						try
						{
							ProcessThread(gd, td);								// process the thread
						}
						catch (ThreadAbortException) { /* nothing to do */ }
						catch (Exception)
						{
							if (Debugger.IsAttached)
								throw;
						}

						
						// Runs on every worker that returns; an aborted one never gets here,
						// because ThreadAbortException is raised again at the end of its catch,
						// so a hard abort ends the run itself. The count is taken under the lock so
						// only the last thread runs the end-of-process steps.
						lock (this)													// see if all the process threads are finished... if so, mark the whole process as done
						{
							// A late thread of an aborted run does not count toward a newer run.
							if (gd != this.globalData)
								return;

							finishedThreads++;										// increase this for every thread completed

							// With 4 threads, the fourth to finish runs this block.
							if (finishedThreads >= gd.TotalThreads)					// all process finished?
							{
								// TickCount wraps about every 24.9 days; Math.Max keeps a wrapped
								// difference from being reported as negative.
								elapsedTimeMS = Math.Max(Environment.TickCount - startTimeMS, 0);	// set the elapsed amount of time of the process

								// Signalled before the end events are raised, so a caller blocked
								// in BeginProcess or WaitForProcess may resume while the events
								// and FinalizeProcess are still running.
								stopEvent.Set();									// mark this process as finished
								processing = false;
								if (reportProgress)
								{
									if (progressTimer != null)
									 {
										progressTimer.Dispose();
										progressTimer = null;
									 }
								}

								OnProgress(this, new ProgressEventArgs { GlobalData = gd, Progress = 1 });		// report end of operation

								OnProcessEnded(this, new ProcessEndedEventArgs { ElapsedMilliseconds = elapsedTimeMS });	// report end of process

								// Called on the last worker thread while the lock is held, after
								// ProcessEnded.
								FinalizeProcess(gd.Data);								// manually finalize process, used by the inheriting class to cleanup after the finish
							}
						}
					});
				}

				threadDatas = new ThreadData[totalThreads];

				for (int a = 0; a < totalThreads; a++)							// create the thread datas and start the threads
				{
					// GenerateThreadData runs on the calling thread, just before each thread
					// starts, so thread 0 may already be working while data for thread 1 is being
					// made.
					threadDatas[a] = new ThreadData { Data = GenerateThreadData(this.globalData, a), Id = a };
					threads[a].Start(new object[] { this.globalData, threadDatas[a] });
				}

				// The timer fires right away and then every 100 ms on a thread-pool thread. It is
				// created after the threads start, so a very short run can finish before this
				// line.
				if (reportProgress)
					progressTimer = new Timer(ProgressUpdate, null, 0, 100);

				// With wait false the call returns as soon as the threads are started; the results
				// are ready only after ProcessEnded.
				if (wait)
					stopEvent.WaitOne();
			}
			catch (ThreadAbortException)
			{
				// If the calling thread is aborted while waiting, the workers are stopped too
				// before the abort goes on.
				AbortProcess();
				throw;
			}
		}

		/// <summary>Aborts all running threads and the process in general.
		/// </summary>
		/// <returns>False if no process was running, true otherwise.</returns>
		public bool AbortProcess()
		{
			return AbortProcess(false);
		}

		/// <summary>Aborts all running threads and the process in general.
		/// </summary>
		/// <param name="softAbort">Set this to true to have soft abort. Any data already processed is used. Please make sure that the internal stop event
		/// checks are done during the middle of the rendering threads, else it will not be taken into account.</param>
		/// <returns>False if no process was running, true otherwise.</returns>
		public virtual bool AbortProcess(bool softAbort)
		{
			// Only the check is locked; the rest runs without the lock, so a worker may finish and
			// raise the end events while the abort is in progress.
			lock (this)
			{
				if (processing == false)
					return false;
			}

			if (reportProgress)														// is the process tracking its progress?
			{
				if (progressTimer != null)
				{
					progressTimer.Dispose();
					progressTimer = null;
				}
			}

			// The flag is the only signal a soft abort sends; a ProcessThread that never checks
			// Aborted runs to the end.
			if (globalData != null)													// something to do here?
				globalData.SetAborted(true);										// signal abort to all processing threads

			if (softAbort == false)
			{
				if (threads != null)
				{
					// Every thread is sent the abort first and only then joined, so all of them
					// stop together instead of one after another.
					for (int a = 0; a < threads.Length; a++)
					{
						if (threads[a].IsAlive)
							threads[a].Abort();										// send abort signals to all threads
					}

					for (int a = 0; a < threads.Length; a++)
					{
						// Each join waits at most 3000 ms; a thread still running after that is
						// left behind, and the method goes on anyway.
						if (threads[a].IsAlive)										// wait until each one is gone, and with a timeout
							threads[a].Join(3000);
					}
				}

				// Aborted threads never count themselves, so the run ends here, and threads still
				// finishing are left out of the count of any later run.
				lock (this)
				{
					processing = false;
					globalData = null;
				}
			}

			// Set even on a soft abort, so a blocked caller returns before the workers have
			// stopped.
			if (stopEvent != null)
				stopEvent.Set();													// make sure this event is set, in case the BeginProcess function is waiting for it

			threads = null;															// clean up this reference

			return true;
		}

		/// <summary>Waits in current thread until the process has been completed. If no process has been started, this
		/// method won't block.
		/// </summary>
		public void WaitForProcess()
		{
			lock (this)
			{
				if (processing == false)
					return;
			}

			try
			{
				stopEvent.WaitOne();
			}
			catch (ThreadAbortException)
			{
				AbortProcess();
				throw;
			}
		}

		/// <summary>Initializes the process, called before the threads have been created.
		/// </summary>
		protected virtual void InitializeProcess(object globalData) { }

		/// <summary>Finalizes the process, called after all the threads have been completed.
		/// </summary>
		protected virtual void FinalizeProcess(object globalData) { }

		/// <summary>Keeps track of process progress and updates references to listeners.
		/// </summary>
		private void ProgressUpdate(object state)
		{
			// Runs on a timer thread, so the processing check is locked against the workers.
			lock (this)
			{
				if (processing == false)												// process is not active anymore, whatever
				{
					if (progressTimer != null)
						progressTimer.Dispose();

					progressTimer = null;

					return;
				}
			}

			if (globalData == null || threadDatas == null)
				return;

			float progress = 0;
			// Each thread has an equal share of the total. With 4 threads at 1, 0.5, 0 and 0.5,
			// the total is 0.5.
			float stepPerThread = 1.0f / threadDatas.Length;

			for (int a = 0; a < threadDatas.Length; a++)
				progress += (threadDatas[a] == null ? 1 : threadDatas[a].Progress) * stepPerThread;

			OnProgress(this, new ProgressEventArgs { GlobalData = globalData, Progress = progress });
		}

		/// <summary>Global data that is common across threads.
		/// </summary>
		public class GlobalData
		{
			/// <summary>
			/// Plain fields with no synchronisation; Aborted is written by AbortProcess and read by
			/// the workers without a lock.
			/// </summary>
			private object data;
			private bool aborted;
			private int totalThreads;

			/// <summary>Get the global data of the process.
			/// </summary>
			public object Data
			{
				get { return data; }
			}

			internal void SetData(object data)
			{
				this.data = data;
			}

			/// <summary>True if the process is aborted, false otherwise.
			/// </summary>
			public bool Aborted
			{
				get { return aborted; }
			}

			internal void SetAborted(bool aborted)
			{
				this.aborted = aborted;
			}

			/// <summary>Get the total number of threads that this instance uses.
			/// </summary>
			public int TotalThreads
			{
				get { return totalThreads; }
			}

			internal void SetTotalThreads(int totalThreads)
			{
				this.totalThreads = totalThreads;
			}
		}

		/// <summary>Global data that is specific to a single thread.
		/// </summary>
		public class ThreadData
		{
			/// <summary>Get or set the aggregate of all the custom thread data an the processing thread.
			/// </summary>
			public object Data { get; set; }

			/// <summary>Gets or sets custom progress data on the thread.
			/// </summary>
			public float Progress { get; set; }

			/// <summary>Gets or sets the identifier of the thread in the system.
			/// </summary>
			public int Id { get; set; }
		}

		/// <summary>Data that is sent whenever a process ends.
		/// </summary>
		public class ProcessEndedEventArgs : EventArgs
		{
			/// <summary>Gets the number of milliseconds that the process has taken to complete.
			/// </summary>
			public int ElapsedMilliseconds { get; internal set; }
		}

		/// <summary>Data that is sent whenever some progresss has been made on the current process.
		/// </summary>
		public class ProgressEventArgs : EventArgs
		{
			/// <summary>Gets a reference to the internal global process data. Check the value of the Aborted field.
			/// </summary>
			public GlobalData GlobalData { get; internal set; }

			/// <summary>Gets a value between 0 and 1 that represents the current process progress in percent of total operation.
			/// </summary>
			public float Progress { get; internal set; }
		}
	}
}
