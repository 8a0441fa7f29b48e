using System;
using System.Threading;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics {

	/// <summary>
	/// Drives uploads with two background threads sharing lockObject: SendThread runs requests when
	/// their start time arrives, CancelThread disconnects the client when a request runs past its
	/// maxDuration.
	/// </summary>
	public class AnalyticsTimer {
		public AnalyticsTimer (AnalyticsClient client, AnalyticsQueue queue) {
			this.client = client;
			this.queue = queue;
			// Only queue-added notifications posted by this queue are observed; each one asks for
			// an upload through the batch ID it carries.
			NotificationCenter.DefaultCenter.AddObserver (ImportantActionAdded, AnalyticsQueue.AnalyticsQueueActionAddedNotification, queue);
		}


		/// <summary>
		/// Calling Start again while running only schedules another send; threads are created only
		/// if none is attached.
		/// </summary>
		public void Start () {
			lock (lockObject) {
				if (!running) {
					running = true;
					// Pending requests left from an earlier stop are discarded so timing starts
					// fresh.
					currentRequest = nextRequest = null;

					if (sendThread == null) {
						sendThread = new Thread (new ParameterizedThreadStart(SendThread.Run));
						sendThread.Start (this);
					}

					if (cancelThread == null) {
						cancelThread = new Thread (new ParameterizedThreadStart(CancelThread.Run));
						cancelThread.Start (this);
					}
				}

				// Runs even when already running, so Start doubles as an upload request.
				Send ();
			}
		}


		/// <summary>
		/// Blocks the caller up to ten waits of 3 seconds each, about 30 seconds, while the last
		/// upload runs with the short fastDuration limit.
		/// </summary>
		public void Stop () {
			lock (lockObject) {
				// While paused for testing, stopping is ignored so queued events stay in place.
				if (!running || pausedForTesting)
					return;

				if (currentRequest != null) {
					// Just let the current request finish, then delete the "lastRequest" and don't wait after this request
					currentRequest.maxDuration = fastDuration;

					long currentTime = TimeManager.GetElapsedRealtime ();
					// A current request scheduled in the future is pulled forward to now so the
					// final upload is not held back by a backoff wait.
					if (currentRequest.startTimestamp > currentTime)
						currentRequest.startTimestamp = currentTime;
				} else {
					// No current request, schedule a whole new request, but in fastDuration seconds so we can send the last bit of analytics
					// but not wait longer than that once we're done.
					nextRequest = new RequestInfo (GetEarliestNextRequestStart (), fastDuration);
				}

				running = false;
				// Wakes both threads so they notice running is false and reschedule or exit.
				Monitor.PulseAll (lockObject);

				const int maxAttempts = 10;

				// Wait for the current attempt to finish
                for (int i=0; i<maxAttempts; i++) {
					try {
	                    Monitor.Wait (lockObject, 3000);
					} catch (Exception e) {
						AnalyticsLog.W ("Exception thrown while waiting in AnalyticsTimer.stop(). {0}", false, e.ToString ());
					}

					// Returns early if Start was called again meanwhile, or once both threads have
					// detached and nothing is pending.
					if (running || (currentRequest == null && nextRequest == null && cancelThread == null && sendThread == null))
						return;
                }

				AnalyticsLog.E ("Max attempts reached in AnalyticsTimer.stop()", false, new Exception("Max attempts reached in AnalyticsTimer.stop()"));
			}
		}

		/// <summary>
		/// Earliest allowed start: 2 seconds after now if a request is in flight, else 2 seconds
		/// after the last request ended, never earlier than now. Example: last start 10000,
		/// duration 1500, now 12000 gives max(12000, 13500) = 13500.
		/// </summary>
		private long GetEarliestNextRequestStart () {
			long currentTime = TimeManager.GetElapsedRealtime ();
			long minimumTime = currentRequest != null ? currentTime + minDelayMillis :
			lastRequest != null ? lastRequest.startTimestamp + lastRequest.duration + minDelayMillis : currentTime;
			return Math.Max (currentTime, minimumTime);
		}


		public void Send () {
			lock (lockObject) {
				// Replacing nextRequest keeps its maxDuration, so a fastDuration request set by
				// Stop stays fast.
				nextRequest = new RequestInfo (GetEarliestNextRequestStart (), nextRequest == null ? normalDuration : nextRequest.maxDuration);
				Monitor.PulseAll (lockObject);
			}
		}


		private void SendThrough(long batchID) {
			lock (lockObject) {
				// Keeps the highest batch ID asked for, so an older notification cannot lower the
				// target.
				batchIDToSendThrough = Math.Max(batchID, batchIDToSendThrough);
				Send ();
			}
		}

		public void ImportantActionAdded(Notification note) {
			// A missing batch ID reads as 0, which leaves an existing target unchanged.
			long batchID = note.UserInfo.Get (AnalyticsQueue.AnalyticsQueueBatchID, 0L);
			SendThrough (batchID);
		}

		public bool AreBackgroundThreadsRunning() {
			return cancelThread != null || sendThread != null;
		}

		public long GetNextRequestStartTime() {
			return nextRequest == null ? 0 : nextRequest.startTimestamp;
		}

		public long GetCurrentRequestStartTime() {
			return currentRequest == null ? 0 : currentRequest.startTimestamp;
		}

		public long GetLastRequestStartTime() {
			return lastRequest == null ? 0 : lastRequest.startTimestamp;
		}

		#region Testing Methods

		// Pause and Resume only exist for testing, to prevent events from being removed from the queue
		// while we're verifying them
		internal void PauseForTesting() {
			pausedForTesting = true;
		}

		internal void ResumeForTesting() {
			pausedForTesting = false;
			Send ();
		}

		/// <summary>
		/// Changes the static delay, so every timer instance is affected.
		/// </summary>
		internal void TestingSetNormalDelayAsSeconds (int seconds) {
			normalDelayMillis = seconds * 1000;

			lock (lockObject) {
				waitTime = normalDelayMillis;
				if (nextRequest != null)
					nextRequest.startTimestamp = TimeManager.GetElapsedRealtime () + waitTime;
				Monitor.PulseAll (lockObject);
			}
		}

		// Get the timer's lock object, so we can put the thread to sleep while unit tests run,
		// preventing the timer from restarting and removing events from the queue
		public Object UnitTestGetLockObject() {
			return lockObject;
		}
		#endregion


		#region Private Classes

		/// <summary>
		/// startTimestamp and duration are elapsed-realtime milliseconds; maxDuration is the limit
		/// CancelThread enforces after start.
		/// </summary>
		private class RequestInfo {
			internal long startTimestamp;
			internal int duration = 0;
			internal int maxDuration;
			internal bool completed = false;

			public RequestInfo (long startTimestamp, int maxDuration) {
				this.startTimestamp = startTimestamp;
				this.maxDuration = maxDuration;
			}


			public override string ToString ()
			{
				return string.Format ("RequestInfo: {0} - {1}", startTimestamp, maxDuration);
			}
		}


		/// <summary>
		/// One upload cycle: pick a ready request under the lock, send outside it, then set the
		/// next start from waitTime.
		/// </summary>
		private class SendThread {
			public static void Run(object timerAsObject) {
				AnalyticsTimer timer = timerAsObject as AnalyticsTimer;

				while (true) {

                    // Called on every loop pass, including passes that only wait.
                    Rebar.Sauron.SauronBehaviour.SubmitReferrerIfRecentlyReceived();

					RequestInfo currentRequest = null;

					try {
						lock (timer.lockObject) {
							// If this thread has been detached, or if both the next/current request is null and the timer is done
							if (timer.sendThread != Thread.CurrentThread || (!timer.running && timer.nextRequest == null && timer.currentRequest == null)) {
								if (timer.sendThread == Thread.CurrentThread)
									timer.sendThread = null;
								Monitor.PulseAll (timer.lockObject);
								break;
							}

							long currentTime = TimeManager.GetElapsedRealtime ();

							// A current request left after a failed send is retried once its
							// backoff start time passes.
							if (timer.currentRequest != null && currentTime >= timer.currentRequest.startTimestamp && !timer.pausedForTesting) {
								// Current request
								currentRequest = timer.currentRequest;
							} else if (timer.currentRequest == null && timer.nextRequest != null && currentTime >= timer.nextRequest.startTimestamp && !timer.pausedForTesting) {
								// Start next item
								currentRequest = timer.currentRequest = timer.nextRequest;
								timer.nextRequest = null;
							} else {
								// Need to wait for an activity to become ready.
								try {
									long waitTime = timer.currentRequest != null ? timer.currentRequest.startTimestamp - currentTime :
									timer.nextRequest != null ? timer.nextRequest.startTimestamp - currentTime : normalDuration;

									// If we're waiting for the queue, or waiting to send avg, just give it a few seconds
									if (timer.pausedForTesting)
										waitTime = normalDuration;

									// If the computed wait is zero or negative, this Wait throws;
									// the catch logs it and the loop rechecks.
									Monitor.Wait (timer.lockObject, (int)waitTime);
								} catch (Exception e) {
									AnalyticsLog.W ("Exception thrown while waiting in SendThread. {0}", false, e.ToString ());
								}

								continue;
							}

							currentRequest.completed = false;
							// Restamped to the actual start so duration and CancelThread's
							// deadline are measured from here.
							currentRequest.startTimestamp = currentTime;
							Monitor.PulseAll (timer.lockObject);
						}

						// get the batches to send
						List<BatchSummary> batches = timer.queue.GetAndProcessBatchesForSending ();

						// send them all
						Dictionary<string, object> response = timer.client.Send (batches);

						// gather timing information
						long currentTime2 = TimeManager.GetElapsedRealtime ();
						currentRequest.duration = (int)(currentTime2 - currentRequest.startTimestamp);

						// check for server response
						int delay = (int)response.Get ("AnalyticsUnavailableKey", -1);
						// server asks us to pause
						if (delay != -1) {
							// -1 means use default
							timer.waitTime = (delay > 0) ? delay * 1000 : normalDelayMillis * 2;

						// check for error response
						} else if (response.Get ("ErrorKey", null as string) != null) {

							string error = response.Get ("ErrorKey", null as string);

							// offline or server error, wait longer
							if (error.StartsWith (AnalyticsClient.ErrorBadResponse + "5") || error.Contains (AnalyticsClient.ErrorNoConnection)) {
								IncrementWaitTime (timer);
							// client error, go to normal time to try again
							} else if (error.StartsWith (AnalyticsClient.ErrorClient)) {
								timer.waitTime = normalDelayMillis;
							} else {
								timer.waitTime = minDelayMillis;
							}

						// no error response
						} else {
							// remove and move on to next batch
							timer.queue.BatchesSentSuccessfully (batches);

							lock(timer.lockObject) {

								timer.lastRequest = currentRequest;
								timer.currentRequest = null;

								// normal delay if we're running normally or stopping but no next request
								// minimum delay if we're stopping with a next request (which will be the fast batch)
								// minimum delay if we're paused
								timer.waitTime = timer.running && timer.nextRequest == null ? normalDelayMillis : minDelayMillis;

								// clear out wait if we're stopping and we've sent a batch that's the
								// same as or greater than the last batch(original analytics data, sent first)
								if (timer.batchIDToSendThrough > 0) {
									bool finishLastBatch = false;
									foreach (BatchSummary b in batches) {
										if (b.GetBatchType () == BatchType.Normal ||
										    b.GetBatchType () == BatchType.Dropped) {
											if (b.GetEndBatchID () >= timer.batchIDToSendThrough) {
												finishLastBatch = true;
												timer.batchIDToSendThrough = 0;
												break;
											}
										}
									}

									if (!finishLastBatch)
										timer.waitTime = minDelayMillis;
								}
							}
						}
					} catch (Exception e) {
						AnalyticsLog.E ("Unexpected exception in SendThread. {0}", false, e, new object[] {e.ToString()});
					}


					try {
						lock (timer.lockObject) {
							// If the send threw before choosing a request, currentRequest is null
							// here; the catch below logs that.
							currentRequest.completed = true;
							if (timer.currentRequest != null)
								timer.currentRequest.startTimestamp = TimeManager.GetElapsedRealtime () + timer.waitTime;
							else if (timer.nextRequest == null) {
								// timer needs to be running, otherwise this would have exited at the beginning of the loop
								if (timer.running)
									timer.nextRequest = new RequestInfo (TimeManager.GetElapsedRealtime () + timer.waitTime, normalDuration);
							} else
								timer.nextRequest.startTimestamp = TimeManager.GetElapsedRealtime () + timer.waitTime;

							// clear out the current request if we're not running
							if (!timer.running && timer.currentRequest != null)
								timer.currentRequest = null;
						}
					} catch (Exception e) {
						AnalyticsLog.E ("Unexpected exception while setting up current/next request in SendThread. {0}", false, e, new object[] {e.ToString()});
					}
				}
			}


			/// <summary>
			/// Backoff grows one normal delay per failure and stops growing at six: 300, 600, ...
			/// up to 1800 seconds with the default delay.
			/// </summary>
			private static void IncrementWaitTime (AnalyticsTimer timer) {
				if (timer.waitTime < normalDelayMillis)
					timer.waitTime = normalDelayMillis;
				else if (timer.waitTime < normalDelayMillis * 6)
					timer.waitTime += normalDelayMillis;
            }
		}


		private class CancelThread {
			public static void Run(object timerAsObject) {
				AnalyticsTimer timer = timerAsObject as AnalyticsTimer;

				while (true) {
					long waitTime = 0;

					try {
						lock (timer.lockObject) {
							// If this thread has been detached, or if both the next/current request is null and the timer is done
							if (timer.cancelThread != Thread.CurrentThread || (!timer.running && timer.nextRequest == null && timer.currentRequest == null)) {
								if (timer.cancelThread == Thread.CurrentThread)
									timer.cancelThread = null;
								Monitor.PulseAll (timer.lockObject);
								break;
							}

							long currentTime = TimeManager.GetElapsedRealtime ();
							if (timer.currentRequest != null) {
								// Only an unfinished request past startTimestamp + maxDuration is
								// cut off; disconnecting makes the blocked Send return.
								if (!timer.currentRequest.completed && currentTime > timer.currentRequest.startTimestamp + timer.currentRequest.maxDuration) {
									timer.client.Disconnect();
									waitTime = minDelayMillis;
								} else {
									long currentWaitTime = timer.currentRequest.startTimestamp - currentTime;
									// Sleeps until this request's deadline; if that deadline has
									// passed, the minimum delay is used instead.
									waitTime = currentWaitTime + timer.currentRequest.maxDuration;
								}
							} else if (timer.nextRequest != null) {
								long currentWaitTime = timer.nextRequest.startTimestamp - currentTime;
								waitTime = currentWaitTime + timer.nextRequest.maxDuration;
							} else if (!timer.running) {
								// Unreachable: the exit check above already breaks when not
								// running with no requests.
								continue;
							} else {
								// this should never happen, bug let's wait a stadard amount of time - that'll either fix it or just be bad
								// either way, this will move the loop along and let it resolve the issue itself
								waitTime = minDelayMillis;
							}
						}
					} catch (Exception e) {
						AnalyticsLog.E ("Unexpected exception in CancelThread. {0}", false, e, new object[] {e.ToString()});
					}

					try {
						lock (timer.lockObject) {
							// Monitor.Wait rejects negative timeouts other than -1, and 0 would
							// spin.
							if (waitTime <= 0)
								waitTime = minDelayMillis;

							Monitor.Wait (timer.lockObject, (int)waitTime);
						}
					} catch (Exception e) {
						AnalyticsLog.W ("Exception thrown while waiting in CancelThread. {0}", false, e.ToString ());
					}
				}
			}
		}

		#endregion


		#region Private Variables
		private const int minDelayMillis = 2 * 1000;
		/// <summary>
		/// Not const so tests can change it; static, so it is shared by all timers.
		/// </summary>
		private static int normalDelayMillis = 300 * 1000;

		private const int normalDuration = 30 * 1000;
		private const int fastDuration = 5 * 1000;


		private AnalyticsClient client;
		private AnalyticsQueue queue;
		private bool running = false;

		private object lockObject = new Object();
		private Thread sendThread;
		private Thread cancelThread;

		private long waitTime;
		private RequestInfo lastRequest, currentRequest, nextRequest;

		private long batchIDToSendThrough;

		private bool pausedForTesting = false;
		#endregion
	}
}
