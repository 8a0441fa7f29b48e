/*
 * Collects analytics actions and error messages from any thread, groups them into batch summaries,
 * saves the summary list to a file and hands batches to a sender. Producers only append to front
 * buffers under maintenanceLock. FlushQueuedActions swaps those buffers with back buffers, then
 * under queueLock files each action into the current Normal summary, records errors in Error
 * summaries and rewrites the file when the queue is dirty. A QueueThread started by Start repeats
 * that flush every two seconds or when pulsed, and Stop waits for it to drain and exit. Sending
 * has two phases: GetAndProcessBatchesForSending marks a prefix of batchSummaries as in flight
 * through sendIndex, and BatchesSentSuccessfully or ErrorWhileSending ends that phase.
 */
namespace Rebar.Analytics {

using System;

using System.Collections.Generic;

using System.IO;

using System.Threading;

using Rebar.Util;

public class AnalyticsQueue{

    /// <summary>
    /// Name of the notification posted from the private Add for actions queued with notify set; its
    /// info dictionary holds the start batch ID of the receiving summary under
    /// AnalyticsQueueBatchID.
    /// </summary>
    public const  String  AnalyticsQueueActionAddedNotification  =  "AnalyticsQueueActionAddedNotification";
    public const  String  AnalyticsQueueBatchID  =  "AnalyticsQueueBatchID";
    /// <summary>
    /// Soft cap on Normal actions sent directly in one send; summaries after it are only merged
    /// into NotYetSent summaries.
    /// </summary>
    private const  int  maxActionsInOneSend  =  2500;
    private const  String  analyticsQueueFile  =  "analyticsQueue.csd";
    /// <summary>
    /// Timeout in milliseconds for the waits in FlushQueuedActions and QueueThread, which gives the
    /// background flush its two-second period.
    /// </summary>
    private const  int  sleepTime  =  2000;
    /// <summary>
    /// Next ID handed to a new Normal summary; it starts at 1 and is saved in the file, while error
    /// summaries for send failures use ID 0.
    /// </summary>
    private long nextBatchID;
    /// <summary>
    /// Guards batchSummaries, currentSummary, lastKnownCurrentSummary, sendIndex and the saved
    /// file; Stop also waits on it for the background thread to finish.
    /// </summary>
    private object queueLock  =  new object(  );
    /// <summary>
    /// Ordered list of all summaries of every type; entries at indexes up to sendIndex are in
    /// flight and are skipped by the drop, condense and error-search loops.
    /// </summary>
    private List<BatchSummary> batchSummaries;
    private BatchSummary currentSummary;
    /// <summary>
    /// Holds the summary most recently taken out of currentSummary by CloseBatch, so the next new
    /// summary can still be given a predecessor.
    /// </summary>
    private BatchSummary lastKnownCurrentSummary;
    /// <summary>
    /// Index of the last summary handed to the sender, or -1 when no send is in progress; every
    /// loop that drops or merges starts at sendIndex + 1.
    /// </summary>
    private int sendIndex;
    private Thread maintenanceThread;
    /// <summary>
    /// Guards the front buffers, threadsSwappingLists and the sleeps of the background thread, so
    /// producers never wait on queueLock.
    /// </summary>
    private object maintenanceLock  =  new object(  );
    /// <summary>
    /// Front buffers that Add and LogToSummary(error, false) append to; the three next lists are
    /// the back buffers they are swapped with.
    /// </summary>
    private List<AnalyticsAction> queuedActions;
    private List<AnalyticsAction> notificationActions;
    private List<String> queuedErrors;
    private List<AnalyticsAction> nextActions;
    private List<AnalyticsAction> nextNotificationActions;
    private List<String> nextErrors;
    /// <summary>
    /// Count of callers inside FlushQueuedActions; a value above zero also makes QueueThread skip
    /// its own flush.
    /// </summary>
    private int threadsSwappingLists;
    /// <summary>
    /// Set by SetQueueDirty and cleared just before SaveQueueNow runs inside a flush.
    /// </summary>
    private bool dirty;
    private bool running;

    public AnalyticsQueue(  ){
        this.batchSummaries  =  new List<BatchSummary>(  );
        this.nextBatchID  =  1;
        // -1 means no summaries are in flight.
        this.sendIndex  =  -  1;
        this.dirty  =  false;
        this.queuedActions  =  new List<AnalyticsAction>(  );
        this.notificationActions  =  new List<AnalyticsAction>(  );
        this.queuedErrors  =  new List<String>(  );
        this.nextActions  =  new List<AnalyticsAction>(  );
        this.nextNotificationActions  =  new List<AnalyticsAction>(  );
        this.nextErrors  =  new List<String>(  );
    }

    //  These are not constant so that they may be changed by the test helpers below
    private static int maxTotalAction  =  5000;

    /// <summary>
    /// Limit on the number of entries in batchSummaries of all types, while maxTotalAction limits
    /// only the actions in Normal summaries.
    /// </summary>
    private static int maxActiveBatches  =  100;

    /// <summary>
    /// Any summaries read from the file are added to the lists already in memory.
    /// </summary>
    public void LoadFromFile(  ){
        if (  System.IO.File.Exists ( Path.Combine( SaveUtil.PersistentDataPath (  ), AnalyticsQueue.analyticsQueueFile ) )  ){
            this.LoadQueueFromFile (  );
        }
    }

    /// <summary>
    /// If Stop is still waiting for the old thread, setting running again and pulsing queueLock
    /// makes Stop return, and the existing thread keeps running instead of a new one being created.
    /// </summary>
    public void Start(  ){
        lock ( this.queueLock ){
            if (  this.running  ==  false  ){
                this.running  =  true;
                Monitor.PulseAll ( this.queueLock );
                if (  this.maintenanceThread  ==  null  ){
                    // The queue itself is passed as the thread argument because QueueThread.Run is
                    // static.
                    this.maintenanceThread  =  new Thread ( new ParameterizedThreadStart ( QueueThread.Run ) );
                    this.maintenanceThread.Start ( this );
                }
            }
        }
    }

    /// <summary>
    /// Setting running to false lets QueueThread leave its loop once both front buffers are empty.
    /// This method then waits for maintenanceThread to become null, which needs up to ten tries of
    /// three seconds each.
    /// </summary>
    public void Stop(  ){
        lock ( this.queueLock ){
            this.running  =  false;
            Monitor.PulseAll ( this.queueLock );
            for (  int i  =  0; i  <  10; i  ++  ){
                // Either Start was called again or the thread has already exited, so a final flush
                // is done here. Without a thread, SetQueueDirty flushes synchronously, and the
                // second flush only handles whatever arrived in between.
                if (  this.running  ==  true  ||  this.maintenanceThread  ==  null  ){
                    this.SetQueueDirty (  );
                    this.FlushQueuedActions (  );
                    return;
                }

                try {
                    // Wait releases queueLock, which the background thread needs for its flush;
                    // the thread pulses queueLock just before it ends.
                    Monitor.Wait ( this.queueLock, 3000 );
                } catch ( Exception ex ) {
                    long batchID  =  this.nextBatchID;
                    if (  this.currentSummary  !=  null  ){
                        batchID  =  this.currentSummary.GetStartBatchID (  );
                    }
                    this.LogToSummary ( String.Format ( "Exception thrown while waiting in AnalyticsQueue.stop(). {0}", ex.ToString (  ) ), batchID, this.currentSummary );
                    Log.TagE ( "AnalyticsQueue", "Possibly unable to log to analytics! Exception thrown while waiting in AnalyticsQueue.stop(). {0}", ex, ex.ToString (  ) );
                    this.FlushQueuedActions (  );
                }
            }
            //  we tried 10 times and couldn't stop, we have to report the error
            long batchID2  =  this.nextBatchID;
            // Errors are recorded against the current summary's batch, or against the ID the next
            // summary will get when there is none.
            if (  this.currentSummary  !=  null  ){
                batchID2  =  this.currentSummary.GetStartBatchID (  );
            }
            this.LogToSummary ( "Max attempts reached in AnalyticsQueue.stop()", batchID2, this.currentSummary );
            Log.TagE ( "AnalyticsQueue", "Possibly unable to log to analytics! Max attempts reached in AnalyticsQueue.stop().", new Exception ( "Max attempts reached in AnalyticsQueue.stop()" ) );
            this.FlushQueuedActions (  );
        }
    }

    /// <summary>
    /// The file is read as an int version that must be 1, the unsigned next batch ID, and then
    /// records of an int length followed by a segment holding one summary and its long checksum,
    /// ending at a length of zero or less.
    /// </summary>
    private void LoadQueueFromFile(  ){
        String path  =  Path.Combine( SaveUtil.PersistentDataPath (  ), AnalyticsQueue.analyticsQueueFile );
        if (  System.IO.File.Exists ( path )  ==  false  ){
            return;
        }
        byte[] bytes  =  File.ReadAllBytes ( path );
        if (  bytes  !=  null  ){
            try {
                ExtendedDataInputStream input  =  new ExtendedDataInputStream ( new MemoryStream( bytes ) );
                int version  =  input.ReadInt (  );
                if (  version  !=  1  ){
                    AnalyticsLog.E ( "Invalid AnalyticsQueue data version: {0}", false, new Exception ( "Invalid AnalyticsQueue data version" ), version );
                    return;
                }
                this.nextBatchID  =  input.ReadUnsignedInt (  );
                int totalActionInBatches  =  0;
                int currentLoop  =  0;
                while(  true  ){
                    // With the default of 100 active batches, at most 1000 records are read.
                    if (  currentLoop  >=  AnalyticsQueue.maxActiveBatches  *  10  ){
                        //  just to make sure we don't get caught in a loop when there's a file format error
                        AnalyticsLog.E ( "AnalyticsQueue is loading too many summaries, stopping now.", false, new Exception ( "AnalyticsQueue is loading too many summaries, stopping now." ) );
                        break;
                    }
                    currentLoop++;
                    BatchSummary summary  =  null;
                    try {
                        int summaryLength  =  input.ReadInt (  );
                        if (  summaryLength <= 0  ){
                            break;
                        }
                        input.BeginSegment ( summaryLength );
                        summary  =  BatchSummary.PrepareToRead (  );
                        object readData  =  summary.Read ( input );
                        long checkSum  =  input.ReadLong (  );
                        input.EndSegment (  );
                        // A summary whose checksum does not match is skipped, and loading goes on
                        // with the next record.
                        if (  summary.Check ( readData )  !=  checkSum  ){
                            AnalyticsLog.E ( "BatchSummary checksum failed: {0}", false, new Exception ( "BatchSummary checksum failed" ), summary );
                            continue;
                        }
                    }
                    catch(  Exception t  ){
                        AnalyticsLog.E ( "Error while loading BatchSummary in AnalyticsQueue", false, t );
                        if (  t is IOException  ){
                            // The IOException is passed on to the outer catch, which logs it and
                            // ends loading, while any other error only skips the record.
                            throw t;
                        }
                        continue;
                    }

                    if (  summary.GetBatchType (  )  ==  BatchType.Normal  ){
                        // The running total also counts summaries that are dropped, so with the
                        // default cap of 5000, once 3000 and then 2500 actions have been read, the
                        // second summary and every later Normal summary are dropped.
                        totalActionInBatches  +=  summary.GetActionCount (  );
                        if (  totalActionInBatches  <  AnalyticsQueue.maxTotalAction
                                &&  (  this.batchSummaries.Count < AnalyticsQueue.maxActiveBatches ||  this.TryToCondenseSummaries (  )  ==  true  )  ){
                            this.batchSummaries.Add ( summary );
                            // The last Normal summary that is kept becomes the current one, so new
                            // actions go on filling it.
                            this.currentSummary  =  summary;
                        }
                        else {
                            this.DropBatchSummary ( summary );
                        }
                    }
                    else {
                        //  Excessive numbers of actions in errors or dropped summaries aren't
                        //  checked here; only the number of batch summaries is limited.
                        if (  this.batchSummaries.Count  <  AnalyticsQueue.maxActiveBatches  ||  this.TryToCondenseSummaries (  )  ==  true  ){
                            // Error and other non-Normal summaries need only a free slot, which
                            // condensing can make by merging two adjacent Dropped or Error
                            // summaries.
                            this.batchSummaries.Add ( summary );
                        }
                        else {
                            AnalyticsLog.E ( "Unable to load summary because we have too many summaries", false, new Exception ( "Unable to load summary because we have too many summaries" ) );
                        }
                    }

                }
            }
            catch(  Exception t  ){
                AnalyticsLog.E ( "Unable to read info from AnalyticsQueue file {0}", false, t, t.ToString (  ) );
            }
        }
    }

    /// <summary>
    /// With no background thread, the flush and save happen at once on the caller's thread;
    /// otherwise the pulse wakes QueueThread early so it flushes and saves.
    /// </summary>
    internal void SetQueueDirty(  ){
        this.dirty  =  true;
        lock ( this.maintenanceLock ){
            if (  this.maintenanceThread  ==  null  ){
                this.FlushQueuedActions (  );
            }
            else {
                Monitor.PulseAll ( this.maintenanceLock );
            }
        }
    }

    /// <summary>
    /// Saves the whole summary list each time rather than appending, and then writes the batch of
    /// each loaded summary that has its own unsaved changes.
    /// </summary>
    protected virtual void SaveQueueNow(  ){
        lock ( this.queueLock ){
            try {
                MemoryStream mem  =  new MemoryStream( 32 ); 
                ExtendedDataOutputStream output  =  new ExtendedDataOutputStream( mem );
                output.WriteInt (  1 );
                output.WriteUnsignedInt ( this.nextBatchID );

                long elapsedTime = TimeManager.GetElapsedRealtime();
                foreach(BatchSummary summary in this.batchSummaries){

                    output.BeginSegment (  );

                    // The same elapsed realtime value is passed for every summary, so all records
                    // in one save share one time base.
                    object writeObject = summary.Write ( output, elapsedTime, true, true, string.Empty );
                    output.WriteLong ( summary.Check ( writeObject ) );

                    output.EndSegment (  );
                    // The length is written before the segment so LoadQueueFromFile can read it
                    // first and limit its read of the record to that many bytes.
                    output.WriteInt ( output.GetSegmentLength (  ) );
                    output.WriteSegment (  );

                }
                // A length of zero ends the loop in LoadQueueFromFile.
                output.WriteInt ( 0 );
                output.Flush (  );
                SaveUtil.WriteAllBytes ( Path.Combine( SaveUtil.PersistentDataPath (  ), AnalyticsQueue.analyticsQueueFile ), mem.ToArray (  ) );

	            // write any loaded batches that are still dirty
	            foreach(BatchSummary summary in this.batchSummaries) {
		            if (summary.GetBatch(  ) !=  null  ) {
			            summary.WriteBatchToFileIfDirty(  );
		            }
	            }
            }
            catch(  Exception t  ){
                AnalyticsLog.E ( "Unable to write info to AnalyticsQueue file {0}", true, t, t.ToString (  ) );
            }
        }
    }

    public void Add( AnalyticsAction action ) {
        this.Add ( action, false );
    }

    /// <summary>
    /// Only buffers the action under maintenanceLock; it reaches a summary on the next flush, so a
    /// notification, if asked for, is posted later and from the flushing thread.
    /// </summary>
    public void Add( AnalyticsAction action, bool notify ) {
        lock ( this.maintenanceLock ){
            this.queuedActions.Add ( action );
            if (  notify  ){
                this.notificationActions.Add ( action );
            }
        }
    }

    /// <summary>
    /// Files each buffered action in order, under queueLock. It makes sure there is a current
    /// summary, starts a new one when the current is full or belongs to another app instance, drops
    /// the oldest eligible Normal summary when the action cap is reached, and retries once in a
    /// fresh summary if adding fails. Each failure is logged, and that action is then left out.
    /// </summary>
    private void Add( List<AnalyticsAction> actions, List<AnalyticsAction> notificationActions ) {
        lock ( this.queueLock ){
            foreach(AnalyticsAction action in actions) {
                //  create a new batch if we must
                if (  this.currentSummary  ==  null  ){
                    this.AssignNewCurrentSummary ( action.AppInstance );
                    if (  this.currentSummary  ==  null  ){
                        AnalyticsLog.E ( "Couldn't find a new current summary for the action.", true, new Exception ( "Couldn't find a new current summary for the action." ) );
                        continue;
                    }
                }
                //  start a new one if the current one is full or belongs to another app instance
                if (  ((  this.currentSummary.GetActionCount() >= Batch.MaxActionsPerBatch)
                            ||  action.AppInstance.Matches ( this.currentSummary.GetAppInstance (  ) )  ==  false ) ){
                    // The full or foreign summary is closed and moved to lastKnownCurrentSummary
                    // before its successor is made, so the new summary gets it as predecessor.
                    this.CloseBatch ( this.currentSummary.GetStartBatchID (  ), true );
                    this.AssignNewCurrentSummary ( action.AppInstance );
                    if (  this.currentSummary  ==  null  ){
                        AnalyticsLog.E ( "Couldn't find a new current summary for the action.", true, new Exception ( "Couldn't find a new current summary for the action." ) );
                        continue;
                    }
                }

                //  drop batches if we hit a maximum
                if ( (  this.GetTotalActions (  ) >= AnalyticsQueue.maxTotalAction  ) ){
                    //  determine whether we have another batch to drop
                    BatchSummary toDrop  =  null;
                    // Only summaries that are not in flight are looked at; the first non-empty
                    // Normal one that is not the current summary is dropped, freeing its actions
                    // from the total. With the default cap, an action that arrives when 5000
                    // actions are held causes exactly one such drop.
                    for(int i  =  this.sendIndex  +  1; i  <  this.batchSummaries.Count; i  ++  ){
                        BatchSummary summary  =  this.batchSummaries[i];
                        if (  summary.GetBatchType (  )  ==  BatchType.Normal
                                &&  toDrop  ==  null
                                &&  (  object.ReferenceEquals ( summary, this.currentSummary )  ==  false  )
                                &&  (  summary.GetActionCount (  ) > 0  ) ){
                            toDrop  =  summary;
                            break;
                        }
                    }
                    if (  toDrop  !=  null  ){
                        this.DropBatchSummary ( toDrop );

                        // Dropping goes through CloseBatch, so if the dropped summary had been the
                        // current one, currentSummary is now null and needs replacing.
                        if (  this.currentSummary  ==  null  ){
                            this.AssignNewCurrentSummary ( action.AppInstance );
                        }
                    }
                    else {
                        AnalyticsLog.E ( "Couldn't find a summary to drop when we went over the max total actions", true, new Exception ( "Couldn't find a summary to drop when we went over the max total actions" ) );
                        continue;
                    }
                }

                //  if the batch won't fit, drop it :(
                if (  this.currentSummary.AddAction ( action )  ==  false  ){
                    // The summary that refused the action is dropped as a whole, and one retry is
                    // made in a new, empty summary.
                    this.DropBatchSummary ( this.currentSummary );
                    this.AssignNewCurrentSummary ( action.AppInstance );
                    //  if we can't add it to an empty summary, we just fail
                    if (  this.currentSummary  ==  null  ){
                        AnalyticsLog.E ( "Couldn't find a new current summary when the previous was dropped.", true, new Exception ( "Couldn't find a new current summary when the previous was dropped." ) );
                        continue;
                    }
                    if (  this.currentSummary.AddAction ( action )  ==  false  ){
                        AnalyticsLog.E ( "Action couldn't be added to the new current summary after the last was dropped.", true, new Exception ( "Action couldn't be added to the new current summary after the last was dropped." ) );
                        continue;
                    }
                }

                //  Notify listeners that the action was added.
                if (  notificationActions.Contains ( action )  ){
                    // The notification carries the start batch ID of the summary that now holds
                    // the action.
                    Dictionary<String,object> info  =  new Dictionary<String,object> (  );
                    info[AnalyticsQueue.AnalyticsQueueBatchID]  =  this.currentSummary.GetStartBatchID (  );
                    NotificationCenter.DefaultCenter.PostNotification ( AnalyticsQueue.AnalyticsQueueActionAddedNotification, this, info );
                }
            }
        }
    }

    /// <summary>
    /// Makes a new Normal summary with the next batch ID, linked to the current or last closed
    /// summary, and makes it current. When the summary cap is reached, it first tries to merge,
    /// then drops eligible Normal summaries one at a time, trying to merge again after each drop.
    /// If no slot is freed, currentSummary is left as it was and the batch ID is still used up.
    /// </summary>
    private void AssignNewCurrentSummary( AppInstance newAppInstance ) {

        //  get a batch ID
        if (  Batch.DeleteFileIfExists ( this.nextBatchID )  ){
            //  this should never happen, something's wrong!
            AnalyticsLog.E ( "A Batch file existed for a batch that we hadn't created a summary for yet {0}", true, new Exception ( "A Batch file existed for a batch that we hadn't created a summary for yet" ), this.nextBatchID );
        }
        // A batch file left over for this ID was removed above, so the new summary starts with no
        // stored batch.
        BatchSummary summary  =  new BatchSummary( BatchType.Normal, this.nextBatchID, (this.currentSummary != null ? this.currentSummary : this.lastKnownCurrentSummary), newAppInstance );
        this.nextBatchID  +=  1;

        //  Make room for the new summary if there are too many active batches
        if (  this.batchSummaries.Count  >=  AnalyticsQueue.maxActiveBatches ){
            if ( this.TryToCondenseSummaries (  )  ==  false  ){
                //  we weren't able to condense them, so
                //  drop a summary until we can, to make room for the one we're about to create.
                BatchSummary toDrop  =  null;
                for(int i  =  this.sendIndex  +  1; i  <  this.batchSummaries.Count; i  ++  ){
                    BatchSummary candidate  =  this.batchSummaries[i];
                    if (  candidate.GetBatchType (  )  ==  BatchType.Normal  &&  (  object.ReferenceEquals ( candidate, this.currentSummary )  ==  false  )  ){

                        //  drop the batch
                        this.DropBatchSummary ( candidate );

                        // A drop alone does not free a slot in the list; only a merge that follows
                        // it does, so the loop keeps dropping until a merge succeeds.
                        if (  this.TryToCondenseSummaries (  )  == true  ){
                            //  we found a batch, so we can break out of the loop
                            toDrop  =  candidate;
                            break;
                        }
                    }
                }
                if (  toDrop  ==  null  ){
                    AnalyticsLog.E ( "Unable to condense summaries list to allow new currentSummary", true, new Exception ( "Unable to condense summaries list to allow new currentSummary" ) );
                    return;
                }
            }
        }

        this.currentSummary  =  summary;
        this.batchSummaries.Add ( this.currentSummary );
    }

    /// <summary>
    /// When batchID belongs to the current summary, that summary is moved out to
    /// lastKnownCurrentSummary, and later actions go into a new one. Otherwise every summary after
    /// sendIndex with that start ID is closed in place.
    /// </summary>
    private void CloseBatch( long batchID, bool doCloseCurrentSummaryBatch ) {
        lock ( this.queueLock ){
            if (  this.currentSummary  !=  null  &&  this.currentSummary.GetStartBatchID (  )  ==  batchID  ){
                //  make sure all actions belong to the old batch, if it's still active
                if (  doCloseCurrentSummaryBatch  ){
                    this.currentSummary.CloseBatch ( true );
                }
                //  we might need to send currentSummary after batches currently sending are finished.
                this.lastKnownCurrentSummary  =  this.currentSummary;
                this.currentSummary  =  null;
            }
            else {
                for(int i  =  this.sendIndex  +  1; i  <  this.batchSummaries.Count; i  ++  ){
                    BatchSummary summary  =  this.batchSummaries[i];
                    if (  summary.GetStartBatchID (  )  ==  batchID  ){
                        summary.CloseBatch ( true );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flushes the buffers first so recent actions are included, then hands out summaries in order:
    /// a leading run is sent as it is and marked in flight through sendIndex, and the rest are
    /// combined into new NotYetSent summaries that only exist in the returned list. The queue is
    /// marked dirty, so the changes are saved on the next flush.
    /// </summary>
    public virtual List<BatchSummary> GetAndProcessBatchesForSending(  ){
        //  If this is called in two places at once, we may process the
        //  summaries twice, which is very undesirable.

        this.FlushQueuedActions (  );

        List<BatchSummary> toSend  =  new List<BatchSummary>(  );
        lock ( this.queueLock ){

            this.sendIndex  =  -  1;
            List<BatchSummary> toProcess  =  new List<BatchSummary>(  );
            BatchSummary mergedSummary  =  null;
            int actionCount  =  0;
            //  Make sure we always send a currentSummary, if there isn't one
            if (  this.batchSummaries.Count  ==  0  ){
                // An empty list gets a fresh Normal summary, so each send carries at least one
                // summary.
                this.AssignNewCurrentSummary ( ConcreteAnalytics.GetAppInstanceManager (  ).GetCurrentAppInstance (  ) );
            }
            // A copy is walked because dropping a summary whose batch cannot load may change
            // batchSummaries.
            List<BatchSummary> batchesInQuestion  =  new List<BatchSummary>( this.batchSummaries );
            // Summaries are sent directly until 2500 Normal actions are reached. Example with
            // counts 1000, 1000, 1000 and 300: the first three are sent directly (before each one
            // the total is 0, 1000 and 2000, all below 2500), so sendIndex ends at 2, and the
            // fourth is merged.
            foreach(BatchSummary summary in batchesInQuestion) {

                //  send summaries directly until the send is full, merge the rest
                //  into summaries that aren't sent yet.
                if (  toProcess.Count  ==  0  ||  actionCount  <  AnalyticsQueue.maxActionsInOneSend  ){
                    //  Add the summaries to the list to be sent one at a time
                    //  and try to load the batch. We need it to be in memory
                    //  to send it.
                    toSend.Add ( summary );
                    // sendIndex counts every summary sent directly, so its final value is the
                    // index of the last one that is in flight.
                    this.sendIndex  +=  1;

                    if (  summary.GetBatchType (  )  ==  BatchType.Normal  ){
                        actionCount  +=  summary.GetActionCount (  );
                        toProcess.Add ( summary );

                        // The batch must be in memory to be sent; if loading fails, the summary is
                        // dropped and taken out of the processed list.
                        if (  summary.LoadBatchIfNeeded (  )  ==  false  ){
                            //  !! ERROR: loading the summary file failed, we don't know
                            //  how many actions were in it.
                            this.DropBatchSummary ( summary );
                            toProcess.Remove ( summary );
                        }
                    }
                    summary.IncrementSendAttempts (  );
                }
                else {
                    // A new NotYetSent summary is started whenever the next summary cannot be
                    // merged into the one being built, so several merged summaries can be sent.
                    if ( mergedSummary  ==  null  ||  summary.CanMergeWith ( mergedSummary )  ==  false  ){
                        mergedSummary  =  new BatchSummary( BatchType.NotYetSent, summary.GetStartBatchID (  ), null, summary.GetAppInstance (  ) );
                        toSend.Add ( mergedSummary );
                        mergedSummary.SetValuesToMergeWith ( summary );
                    }
                    mergedSummary.MergeIntoThis ( summary );
                }
            }

    	    //  Close the Current Batch. This must be done before we write the log, or we
    	    //  don't know where all the actions belong.
    	    if (  this.currentSummary  !=  null  &&  toProcess.Contains ( this.currentSummary )  ){
                // The current summary is closed without closing its batch, and the next action
                // then starts a new summary, so nothing is added to a batch that is being sent.
                this.CloseBatch ( currentSummary.GetStartBatchID (  ), false );
            }
            this.SetQueueDirty (  );
        }
        return toSend;
    }

    /// <summary>
    /// Only the summaries that really sit in batchSummaries are removed; the NotYetSent summaries
    /// built for sending were never in the list, and the summaries merged into them stay queued for
    /// a later send.
    /// </summary>
    public virtual void BatchesSentSuccessfully( List<BatchSummary> batches ) {
        lock ( this.queueLock ){
            //  we need to remove any types other than "NotYetSent"
            foreach(BatchSummary batch in batches) {
                if (  batch.GetBatchType (  )  ==  BatchType.Normal  ||  batch.GetBatchType (  )  ==  BatchType.Dropped  ||  batch.GetBatchType (  )  ==  BatchType.Error  ){
                    this.batchSummaries.Remove ( batch );
                    batch.CloseBatch ( false );
                }
            }
            this.sendIndex  =  -  1;
            this.SetQueueDirty (  );
        }
    }
    public void ErrorWhileSending( List<BatchSummary> batches, String error, String unformattedError ) {
        lock ( this.queueLock ){
            // The send is over, so in-flight summaries are open again to drops, merges and
            // resending.
            this.sendIndex  =  -  1;

            //  make sure we don't duplicate on errors, this could fill us up
            bool alreadyAdded  =  false;
            if (  batches  !=  null  &&  batches.Count > 0  ){
                foreach(BatchSummary batch in batches) {
                    // A summary with start and end ID 0 is an error summary made by an earlier
                    // failed send; a similar error is added to it instead of creating another
                    // summary. Each such summary in the list gets the error.
                    if (  batch.GetStartBatchID (  )  ==  batch.GetEndBatchID (  )  &&  batch.GetStartBatchID (  )  ==  0  &&  batch.HasSimilarError ( unformattedError )  ){
                        alreadyAdded  =  true;
                        batch.AddSimilarError ( unformattedError );
                    }
                }
            }

            if (  alreadyAdded  ==  false  ){
                // Batch ID 0 makes LogToSummary create a new Error summary and put it at sendIndex
                // + 1, which is the front of the list here because sendIndex is -1.
                this.LogToSummary ( error, 0, null );
            }

            this.SetQueueDirty (  );
        }
    }

    /// <summary>
    /// With holdsQueueLock false, the error is only buffered and no lock but maintenanceLock is
    /// taken; it is recorded on the next flush.
    /// </summary>
    public void LogToSummary(String error, bool holdsQueueLock){
        if (  holdsQueueLock  ){
            long batchID  =  this.nextBatchID;
            if (  this.currentSummary  !=  null  ){
                batchID  =  this.currentSummary.GetStartBatchID (  );
            }
            this.LogToSummary ( error, batchID, this.currentSummary );
        }
        else {
            lock ( this.maintenanceLock ){
                this.queuedErrors.Add ( error );
            }
        }
    }

    /// <summary>
    /// Records each buffered error against the current summary's start ID, or against nextBatchID
    /// when there is no current summary.
    /// </summary>
    private void LogToSummary( List<String> errors ) {
        lock ( this.queueLock ){
            foreach(String error in errors) {
                long batchID  =  this.nextBatchID;
                if (  this.currentSummary  !=  null  ){
                    batchID  =  this.currentSummary.GetStartBatchID (  );
                }
                this.LogToSummary ( error, batchID, this.currentSummary );
            }
        }
    }

    /// <summary>
    /// Adds the error to the Error summary with this batch ID, making one if none exists after
    /// sendIndex. ID 0 never matches an existing summary, so each such call makes a new summary.
    /// The new summary takes its app instance from the given summary, or from the current app
    /// instance when that summary is null.
    /// </summary>
    private void LogToSummary( String error, long batchID, BatchSummary batchSummaryForAppInstanceID ) {
        lock ( this.queueLock ){
            BatchSummary summary  =  null;
            //  Look backwards, because if the summary is placed after the sendIndex
            //  due to an error trying to send something, we want to put error logs for
            //  the batch summary you just send there, not to the current one.
            for(int i  =  this.batchSummaries.Count  -  1; i  >  this.sendIndex; i  --  ){
                // The search runs from the end back to just after sendIndex, so the newest
                // matching Error summary that is not in flight is used.
                BatchSummary candidate  =  this.batchSummaries[i];
                if (  (candidate.GetBatchType (  )  ==  BatchType.Error)  &&  candidate.GetStartBatchID (  )  ==  batchID &&  batchID != 0  ){
                    summary  =  candidate;
                    break;
                }
            }
            if (  summary  ==  null  ){
                summary  =  new BatchSummary( BatchType.Error, batchID, null, (batchSummaryForAppInstanceID != null ? batchSummaryForAppInstanceID.GetAppInstance (  ) : ConcreteAnalytics.GetAppInstanceManager (  ).GetCurrentAppInstance (  ) ) );
                if (  this.batchSummaries.Count < AnalyticsQueue.maxActiveBatches || this.TryToCondenseSummaries (  )  ==  true  ){
                        if (  batchID  ==  0  ){
                            //  it's not a batch, so we need to send it at the end of the list
                            if (  this.sendIndex  >=  0  ){
                                AnalyticsLog.E ( "Send index was 0 or greater when trying to log a new error during sending.", true, new Exception ( "Send index was 0 or greater when trying to log a new error during sending." ) );
                            }
                            // A summary with ID 0 goes right after the in-flight ones, so it is
                            // first in line for the next send.
                            this.batchSummaries.Insert ( this.sendIndex + 1, summary );
                        }
                        else {
                            //  bump a regular summary
                            this.batchSummaries.Add ( summary );
                        }
                }
            }
            summary.AddToLog ( error );
        }
    }

    private void DropBatchSummary( BatchSummary toDrop ) {
        lock ( this.queueLock ){

            this.CloseBatch ( toDrop.GetStartBatchID (  ), true );
            toDrop.DropBatch (  );

        }
    }

    /// <summary>
    /// Frees at most one slot per call: it finds the first adjacent pair after sendIndex that are
    /// both Dropped or both Error and can merge, merges the second into the first and removes the
    /// second.
    /// </summary>
    private bool TryToCondenseSummaries(  ){
        for(int i  =  this.sendIndex  +  1; i  <  this.batchSummaries.Count  -  1; i  ++  ){
            BatchSummary summary1  =  this.batchSummaries[i];
            BatchSummary summary2  =  this.batchSummaries[i+1];
            if (  summary1.GetBatchType (  )  ==  summary2.GetBatchType (  )  ){
                if (  summary1.GetBatchType (  )  ==  BatchType.Dropped  ||  summary1.GetBatchType (  )  ==  BatchType.Error  ){
                    if (  summary1.CanMergeWith ( summary2 )  ){
                        summary1.MergeIntoThis ( summary2 );
                        this.batchSummaries.Remove ( summary2 );
                        //  we've found something we can do
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sums the actions of Normal summaries only, in flight ones included, since those still hold
    /// their actions until sent.
    /// </summary>
    private int GetTotalActions(  ){
        int total  =  0;
        foreach(BatchSummary summary in this.batchSummaries) {
            if (  summary.GetBatchType (  )  ==  BatchType.Normal  ){
                total  +=  summary.GetActionCount (  );
            }
        }
        return total;
    }

    /// <summary>
    /// Swaps the front and back buffers under maintenanceLock, then processes the taken lists under
    /// queueLock, so producers can go on adding while batches are built. The counter keeps only one
    /// thread in this method at a time, and the finally block pulses every waiting thread when this
    /// one is done.
    /// </summary>
    private void FlushQueuedActions(  ){
        List<AnalyticsAction> actions, notificationActions;
        List<String> errors;
        lock ( this.maintenanceLock ){
            this.threadsSwappingLists  ++  ;
            //  wait until we are the only thread running
            while (  this.threadsSwappingLists  >  1  ){
                this.threadsSwappingLists  --  ;
                try {
                    Monitor.Wait ( this.maintenanceLock, AnalyticsQueue.sleepTime );
                } catch ( Exception ex ) {
                    AnalyticsLog.W ( "Exception thrown while waiting in flushQueuedActions. {0}", false, ex.ToString (  ) );
                }
                this.threadsSwappingLists  ++  ;
            }

            //  swap the arrays for fastest access
            actions  =  this.queuedActions;
            notificationActions  =  this.notificationActions;
            errors  =  this.queuedErrors;
            this.queuedActions  =  this.nextActions;
            this.notificationActions  =  this.nextNotificationActions;
            this.queuedErrors  =  this.nextErrors;
            // The cleared lists are the ones the previous flush took, so they are emptied only
            // now, after that flush has ended.
            this.queuedActions.Clear (  );
            this.notificationActions.Clear (  );
            this.queuedErrors.Clear (  );
            this.nextActions  =  actions;
            this.nextNotificationActions  =  notificationActions;
            this.nextErrors  =  errors;
        }
        try {
            lock ( this.queueLock ){
                this.Add ( actions, notificationActions );
                this.LogToSummary ( errors );
                // dirty is cleared before saving, so a SetQueueDirty made during the save causes
                // one more save later.
                if (  dirty  ){
                    this.dirty  =  false;
                    this.SaveQueueNow (  );
                }
            }
        }
        finally {
            lock ( this.maintenanceLock ){
                this.threadsSwappingLists  --  ;
                Monitor.PulseAll ( this.maintenanceLock );
            }
        }
    }

    public bool AreBackgroundThreadsRunning(  ){
        // Only true while the thread has not yet set maintenanceThread to null on exit.
        return ! ( this.maintenanceThread  ==  null );
    }


    private class QueueThread {

        /// <summary>
        /// Loops until the queue is stopped and both front buffers are empty. While running, it
        /// sleeps up to two seconds or until pulsed, skips the round if another flush is in
        /// progress and otherwise flushes. Any exception in a round is logged and the loop goes on.
        /// </summary>
        public static void Run(Object queueAsObject){
            AnalyticsQueue queue  =  queueAsObject as AnalyticsQueue;

            while (true) {
                try {
                    lock ( queue.maintenanceLock ){

                        if (  queue.running  ==  true  ){
                            try {
                                Monitor.Wait ( queue.maintenanceLock, AnalyticsQueue.sleepTime );
                            }
                            catch(  Exception ex  ){
                                AnalyticsLog.W ( "Exception thrown while waiting in QueueThread. {0}", false, ex.ToString (  ) );
                            }
                        }

                        //  lists are being swapped, we must wait until flushQueuedActions is complete
                        //  we don't need to use a wait, because someone will notify us when threadsSwappingLists
                        //  becomes 0.
                        if (  queue.threadsSwappingLists  >  0  ){
                            // Returns to the top of the loop, where a running thread sleeps again;
                            // the pulse at the end of the other flush wakes it.
                            continue;
                        }
                    }

                    queue.FlushQueuedActions (  );

                    lock ( queue.maintenanceLock ){
                        //  Kill the thread
                        if (  queue.running  ==  false  &&  queue.queuedActions.Count  ==  0  &&  queue.queuedErrors.Count  ==  0  ){
                            // Clearing the field here, under maintenanceLock, is what lets Stop
                            // return and Start make a new thread.
                            queue.maintenanceThread  =  null;
                            break;
                        }
                    }
                }
                catch(  Exception ex  ){
                    AnalyticsLog.E ( "Unexpected exception in QueueThread. {0}", false, ex, ex.ToString (  ) );
                }
            }

            //  in case someone was waiting while this thread was running
            lock ( queue.queueLock ){
                // Wakes a Stop that is waiting on queueLock, so it sees the thread has exited.
                Monitor.PulseAll ( queue.queueLock );
            }

        }
    }

    //
    // These are for tests only
    //
    public  static  void  SetMaxTotalActions  (  int  newActions  )  {
        // Static, so the changed limit applies to every queue instance until it is set again.
        maxTotalAction  =  newActions;
    }
    public  static  void  SetMaxActiveBatches  (  int  newBatches  )  {
        maxActiveBatches  =  newBatches;
    }
    public  int  GetCurrentSummaryNumberOfActions  (  )  {
        // Returns 0 when there is no current summary, as after a send.
        return  currentSummary  !=  null  ?  currentSummary.GetActionCount  (  )  :  0;
    }
    public  bool  GetDirty  (  )  {
        return  dirty;
    }
    public  void  TestingSetNextBatchID  (  long  newID  )  {
        nextBatchID  =  newID;
    }
    public  BatchSummary  GetCurrentSummary  (  )  {
        return  currentSummary;
    }

    //
    // Others!
    //
    public void Add( List<AnalyticsAction> actions ) {
        // Files the actions at once under queueLock, not through the buffers; no notifications are
        // posted because the notification list is empty.
        this.Add ( actions, new List<AnalyticsAction>() );
    }
    public  static  void  UnitTestCompleteResetMaxValues  (  )  {
        // Restores the starting values of both limits after a test changes them.
        AnalyticsQueue.maxTotalAction  =  5000;
        AnalyticsQueue.maxActiveBatches  =  100;
    }

}

}
