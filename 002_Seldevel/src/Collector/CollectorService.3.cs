/*
 * Holds the resumable async bodies behind several CollectorService operations, each written as a
 * struct that implements IAsyncStateMachine. The bucket query checks activity and coverage and
 * then picks one of three loading paths, which can merge an older load with a fresher one. Four
 * small machines hand quality event, threshold and transition evaluation to evaluator objects and
 * return what those objects collect. The report machine opens a profile scope, exports samples and
 * writes a fixed-column text report. In the MoveNext methods, State holds the resume point (0 and
 * up), -1 while running and -2 when done; awaiters are parked in fields across suspensions, and
 * per-call objects are cleared at both exits.
 */
using App.Networking;
using App.Strings;
using Caching;
using CacheEntries;
using Remoting;
using Sessions;
using Utils;
using Seldevel;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Collector
{
    public partial class CollectorService : RemotableService, ICollector
    {
        /// <summary>
        /// Resolves a bucket request. It validates the profile and the end time, awaits the data
        /// range, the activity check and the coverage check, and may notify a connected handler. It
        /// then returns buckets from a direct load, from a merge of a full load with a recent
        /// reload, or from a single BucketLoader load.
        /// </summary>
        private struct BucketLoadState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Values 0 to 7 are resume points, one per await. Any other value sends the loop to
            /// the default branch, which starts the whole operation from the beginning.
            /// </summary>
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IDataPointBuckets> TaskBuilder;

            public CollectorService Collector;

            public DateTime EndTime;

            public DateTime StartTime;

            /// <summary>
            /// The period is passed to ShouldSkipSample, FloorToWholePeriod and both loaders, so
            /// every bucket boundary on every path follows the same period.
            /// </summary>
            public long Period;

            public bool IsPartial;

            public int BucketCount;

            public bool Descending;

            public CancellationToken CancelToken;

            /// <summary>
            /// Set from the activity check. When the sample is skipped and this is true, the flow
            /// goes straight to a full BucketLoader load, and at Finish it blocks the sync request.
            /// </summary>
            private bool HasPendingData;

            /// <summary>
            /// Needed only until the activity check completes. Step 1 clears it so the struct does
            /// not keep the reference across the later awaits.
            /// </summary>
            private DataValidator Checker;

            /// <summary>
            /// Session captured for the activity check and cleared together with Checker once that
            /// check returns.
            /// </summary>
            private ICollectorOptions ValidationContext;

            /// <summary>
            /// Only used as the start argument of the activity check.
            /// </summary>
            private DateTime WindowStart;

            /// <summary>
            /// Starts as EndTime for the activity check. On the merge path it is overwritten with
            /// the floored latest entry end and becomes the split point between the full load and
            /// the recent reload.
            /// </summary>
            private DateTime WindowEnd;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IDateTimeRange> RangeAwaiter;

            private global::System.Runtime.CompilerServices.TaskAwaiter<bool> BoolAwaiter;

            private global::System.Runtime.CompilerServices.TaskAwaiter VoidAwaiter;

            /// <summary>
            /// Null means no merged result has been built yet. CheckBuckets uses this to decide
            /// whether the single-load fallback is still needed.
            /// </summary>
            private IDataPointBuckets Buckets;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IDataPointBuckets> BucketsAwaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                // Internal step numbers, kept above the resume points 0 to 7 so they never clash
                // with them. Only awaits write State, so these values are never stored there.
                const int ChooseSource = 8;
                const int CheckBuckets = 9;
                const int Finish = 10;
                int state = this.State;
                CollectorService collector = this.Collector;
                IDataPointBuckets result = null;
                try
                {
                    // Drives the loop within one MoveNext call. When an awaiter has already
                    // completed, step is set to the matching resume number and the loop continues
                    // without suspending.
                    int step = state;
                    if (state >= 0)
                    {
                        // Marks the machine as running while a resumed step executes. A negative
                        // entry value, such as the first call, is left unchanged.
                        this.State = -1;
                    }
                    bool finished = false;
                    while (!finished)
                    {
                        switch (step)
                        {
                            default:
                                // Runs before any await, so an invalid profile faults the task
                                // before the session or the data range is touched.
                                collector.Profile().Validate();
                                // Only DateTime.MinValue is rejected here. A start after the end
                                // is caught later, and only on the skip path.
                                if (EndTime == DateTime.MinValue)
                                {
                                    throw new Exception(string.Format(StringTable.GetEndTimeInvalidFormat(), EndTime));
                                }
                                Checker = collector.StatusSource();
                                ValidationContext = collector.Session();
                                WindowStart = StartTime;
                                WindowEnd = EndTime;
                                // The stored data's range is fetched first because its End is the
                                // last argument of the activity check in step 0.
                                RangeAwaiter = collector.GetDataTemporalsAsync().GetAwaiter();
                                if (!RangeAwaiter.IsCompleted)
                                {
                                    this.State = 0;
                                    // Suspends. When the awaiter completes, the builder calls
                                    // MoveNext again, State 0 is read into step, and execution
                                    // continues at case 0 with the awaiter still in its field.
                                    TaskBuilder.AwaitUnsafeOnCompleted(ref RangeAwaiter, ref this);
                                    return;
                                }
                                step = 0;
                                break;
                            case 0:
                                {
                                    IDateTimeRange range = RangeAwaiter.GetResult();
                                    RangeAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDateTimeRange>);
                                    // Asks whether there is activity between WindowStart and
                                    // WindowEnd, passing the end of the stored data as a further
                                    // bound.
                                    BoolAwaiter = Checker.HasActivity(ValidationContext, WindowStart, WindowEnd, range.End).GetAwaiter();
                                    if (!BoolAwaiter.IsCompleted)
                                    {
                                        this.State = 1;
                                        TaskBuilder.AwaitUnsafeOnCompleted(ref BoolAwaiter, ref this);
                                        return;
                                    }
                                    step = 1;
                                    break;
                                }
                            case 1:
                                {
                                    bool pending = BoolAwaiter.GetResult();
                                    BoolAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<bool>);
                                    Checker = null;
                                    ValidationContext = null;
                                    HasPendingData = pending;
                                    // Coverage is checked on the profile for the original
                                    // StartTime to EndTime, not on the window fields.
                                    BoolAwaiter = collector.Session().HasCoverage(collector.Profile(), StartTime, EndTime).GetAwaiter();
                                    if (!BoolAwaiter.IsCompleted)
                                    {
                                        this.State = 2;
                                        TaskBuilder.AwaitUnsafeOnCompleted(ref BoolAwaiter, ref this);
                                        return;
                                    }
                                    step = 2;
                                    break;
                                }
                            case 2:
                                {
                                    bool covered = BoolAwaiter.GetResult();
                                    BoolAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<bool>);
                                    // The connected handler is called only when the range is
                                    // covered and a handler is attached. In every other case the
                                    // flow goes directly to choosing a source.
                                    if (!covered || collector.connected == null)
                                    {
                                        step = ChooseSource;
                                        break;
                                    }
                                    // The handler receives the collector's user name and is
                                    // awaited. Its completion, or its exception, therefore happens
                                    // before any buckets load.
                                    VoidAwaiter = collector.connected(new CommentChangedArgs
                                    {
                                        CollectorID = collector.UserName()
                                    }).GetAwaiter();
                                    if (!VoidAwaiter.IsCompleted)
                                    {
                                        this.State = 3;
                                        TaskBuilder.AwaitUnsafeOnCompleted(ref VoidAwaiter, ref this);
                                        return;
                                    }
                                    step = 3;
                                    break;
                                }
                            case 3:
                                VoidAwaiter.GetResult();
                                VoidAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                step = ChooseSource;
                                break;
                            case ChooseSource:
                                {
                                    // When ShouldSkipSample returns false,
                                    // LoadDataPointBucketsAsync supplies the result and case 7
                                    // returns it as is. That path bypasses the ordering check, the
                                    // merge, the MoreDetailAvailable reset and the sync request at
                                    // Finish.
                                    if (!collector.ShouldSkipSample(Period, HasPendingData, IsPartial))
                                    {
                                        BucketsAwaiter = collector.LoadDataPointBucketsAsync(BucketCount, StartTime, EndTime, Period, Descending, IsPartial, CancelToken).GetAwaiter();
                                        if (!BucketsAwaiter.IsCompleted)
                                        {
                                            this.State = 7;
                                            TaskBuilder.AwaitUnsafeOnCompleted(ref BucketsAwaiter, ref this);
                                            return;
                                        }
                                        step = 7;
                                        break;
                                    }
                                    // This ordering check runs only on the skip path; the direct
                                    // load above never reaches it.
                                    if (StartTime > EndTime)
                                    {
                                        throw new Exception(string.Format(StringTable.GetStartAfterEndFormat(), StartTime, EndTime));
                                    }
                                    Buckets = null;
                                    step = CheckBuckets;
                                    // Three conditions fall back to one full BucketLoader load:
                                    // pending activity, a sample that would be skipped even with
                                    // pending data, or start and end flooring to the same whole
                                    // period. For example, if both times floor to the same period
                                    // start, there is no earlier part to split off.
                                    if (HasPendingData || collector.ShouldSkipSample(Period, true, IsPartial) || !(StartTime.FloorToWholePeriod(Period) != EndTime.FloorToWholePeriod(Period)))
                                    {
                                        break;
                                    }
                                    DataValidator validator = collector.StatusSource();
                                    // Takes the latest computed end time among repository entries
                                    // inside the range. A null validator, repository or query
                                    // result makes latestEnd null, and the flow falls back to the
                                    // full load.
                                    DateTime? latestEnd = validator?.GetRepository()?.FindEntriesInRange(StartTime, EndTime)?.Select(DelegateCache.Instance.ComputeEndTime).DefaultIfEmpty().Max();
                                    if (!latestEnd.HasValue)
                                    {
                                        break;
                                    }
                                    // Floors the latest entry end to a whole period. If that
                                    // boundary is not after StartTime, the range cannot be split
                                    // and the full load is used instead.
                                    WindowEnd = latestEnd.Value.FloorToWholePeriod(Period);
                                    if (!(WindowEnd > StartTime))
                                    {
                                        break;
                                    }
                                    BucketsAwaiter = collector.LoadDataPointBucketsAsync(BucketCount, StartTime, EndTime, Period, Descending, IsPartial, CancelToken).GetAwaiter();
                                    if (!BucketsAwaiter.IsCompleted)
                                    {
                                        this.State = 4;
                                        TaskBuilder.AwaitUnsafeOnCompleted(ref BucketsAwaiter, ref this);
                                        return;
                                    }
                                    step = 4;
                                    break;
                                }
                            case 4:
                                Buckets = BucketsAwaiter.GetResult();
                                BucketsAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDataPointBuckets>);
                                // The part from WindowEnd to EndTime is reloaded through
                                // BucketLoader only after the full-range load has finished, so its
                                // buckets are the fresher copy.
                                BucketsAwaiter = BucketLoader.LoadBucketsAsync(collector, collector.Profile(), BucketCount, WindowEnd, EndTime, Period, Descending, CancelToken).GetAwaiter();
                                if (!BucketsAwaiter.IsCompleted)
                                {
                                    this.State = 5;
                                    TaskBuilder.AwaitUnsafeOnCompleted(ref BucketsAwaiter, ref this);
                                    return;
                                }
                                step = 5;
                                break;
                            case 5:
                                {
                                    List<IDataPointBucket> recent = BucketsAwaiter.GetResult().Points;
                                    BucketsAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDataPointBuckets>);
                                    // An empty reload leaves the full-range buckets untouched.
                                    if (recent.Count > 0)
                                    {
                                        // Drops leading buckets that the reload already covers,
                                        // comparing each one against the last reloaded unit
                                        // number. For example, full units 3,4,5,6 and reloaded
                                        // 1,2,3,4 remove 3 and 4, and the insert below gives
                                        // 1,2,3,4,5,6. The loop stops at the first bucket that is
                                        // past the reload, or when the list is empty.
                                        while (Buckets.Points.Count > 0 && Buckets.Points[0].UnitNumber <= recent.Last().UnitNumber)
                                        {
                                            Buckets.Points.RemoveAt(0);
                                        }
                                        // Reloaded buckets go to the front, in the order the
                                        // loader returned them.
                                        Buckets.Points.InsertRange(0, recent);
                                    }
                                    step = CheckBuckets;
                                    break;
                                }
                            case CheckBuckets:
                                if (Buckets != null)
                                {
                                    step = Finish;
                                    break;
                                }
                                // Loads the whole range in one call for every skip-path case where
                                // no merged result was built.
                                BucketsAwaiter = BucketLoader.LoadBucketsAsync(collector, collector.Profile(), BucketCount, StartTime, EndTime, Period, Descending, CancelToken).GetAwaiter();
                                if (!BucketsAwaiter.IsCompleted)
                                {
                                    this.State = 6;
                                    TaskBuilder.AwaitUnsafeOnCompleted(ref BucketsAwaiter, ref this);
                                    return;
                                }
                                step = 6;
                                break;
                            case 6:
                                Buckets = BucketsAwaiter.GetResult();
                                BucketsAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDataPointBuckets>);
                                // Only this fallback clears MoreDetailAvailable. Merged buckets
                                // keep the flag exactly as LoadDataPointBucketsAsync returned it.
                                Buckets.MoreDetailAvailable = false;
                                step = Finish;
                                break;
                            case Finish:
                                // A config sync is requested only when points came back, no
                                // activity is pending and the collector is not ready. The request
                                // is not awaited, so the result is returned right after it is
                                // made.
                                if (Buckets.Points.Any() && !HasPendingData && !collector.IsReady())
                                {
                                    collector.configSource.RequestSync(collector, null, null);
                                }
                                result = Buckets;
                                finished = true;
                                break;
                            // Result of the direct load chosen in ChooseSource, returned without
                            // further changes.
                            case 7:
                                result = BucketsAwaiter.GetResult();
                                BucketsAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDataPointBuckets>);
                                finished = true;
                                break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from every step, including the validation throws, fault the
                    // returned task rather than escaping MoveNext.
                    State = -2;
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                // Runs only after the loop has set result, either the merged or fallback buckets
                // from Finish or the direct load from case 7.
                TaskBuilder.SetResult(result);
            }

            /// <summary>
            /// Passes the boxed copy of this struct to the builder so that later resumptions run on
            /// that copy.
            /// </summary>
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Builds a ThresholdEventEvaluator from the definition and threshold, runs it for one
        /// channel from Start up to Timestamp, and returns the events it collected.
        /// </summary>
        private struct QualityEventsState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IList<IQualityEventPS>> TaskBuilder;

            public DateTime Timestamp;

            public IQualityDefPS Definition;

            /// <summary>
            /// Passed to the evaluator's constructor together with the definition.
            /// </summary>
            public float Threshold;

            public CollectorService Collector;

            public int Channel;

            public DateTime Start;

            public CancellationToken CancelToken;

            /// <summary>
            /// Kept in a field because its events are read after the await completes. It is cleared
            /// at both exits so the finished struct no longer holds it.
            /// </summary>
            private ThresholdEventEvaluator Evaluator;

            private global::System.Runtime.CompilerServices.TaskAwaiter Awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                CollectorService collector = this.Collector;
                IList<IQualityEventPS> result;
                try
                {
                    global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                    // Only state 0 means an evaluation is suspended; every other value starts a
                    // new one.
                    if (state != 0)
                    {
                        // Only DateTime.MinValue is rejected. Timestamp is the end of the
                        // evaluated range, so it is checked before the evaluator is built.
                        if (Timestamp == DateTime.MinValue)
                        {
                            throw new Exception(string.Format(StringTable.GetTimestampInvalidFormat(), Timestamp));
                        }
                        Evaluator = new ThresholdEventEvaluator(Definition, Threshold);
                        awaiter = Evaluator.EvaluateAsync(collector, collector.Profile(), Channel, Start, Timestamp, CancelToken).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            int awaitState = 0;
                            state = awaitState;
                            this.State = awaitState;
                            // The awaiter is stored in the field before suspending so the resumed
                            // call can read its outcome in the else branch.
                            Awaiter = awaiter;
                            TaskBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                        int runningState = -1;
                        state = runningState;
                        this.State = runningState;
                    }
                    // Rethrows any failure of the evaluation, which the catch below turns into a
                    // faulted task.
                    awaiter.GetResult();
                    // The events are read from the evaluator only after its evaluation has
                    // completed without error.
                    result = Evaluator.GetEvents();
                }
                catch (Exception exception)
                {
                    State = -2;
                    Evaluator = null;
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                Evaluator = null;
                TaskBuilder.SetResult(result);
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Runs a QualityEventEvaluator over Start to End for one channel and returns its single
        /// Result, which may be whatever the evaluator left there.
        /// </summary>
        private struct QualityEventState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IQualityEventPS> TaskBuilder;

            public IQualityDefPS Definition;

            public CollectorService Collector;

            public int Channel;

            public DateTime Start;

            public DateTime End;

            public CancellationToken CancelToken;

            private QualityEventEvaluator Evaluator;

            private global::System.Runtime.CompilerServices.TaskAwaiter Awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                CollectorService collector = this.Collector;
                IQualityEventPS qualityEvent;
                try
                {
                    global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                    if (state != 0)
                    {
                        // A new evaluator is created for each run, so no state carries over
                        // between calls.
                        Evaluator = new QualityEventEvaluator(Definition);
                        awaiter = Evaluator.EvaluateAsync(collector, collector.Profile(), Channel, Start, End, CancelToken).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            int awaitState = 0;
                            state = awaitState;
                            this.State = awaitState;
                            Awaiter = awaiter;
                            TaskBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                        int runningState = -1;
                        state = runningState;
                        this.State = runningState;
                    }
                    // Rethrows any evaluation failure before Result is read.
                    awaiter.GetResult();
                    qualityEvent = Evaluator.Result;
                }
                catch (Exception exception)
                {
                    State = -2;
                    // Released on both exit paths so the completed struct does not hold the
                    // evaluator.
                    Evaluator = null;
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                Evaluator = null;
                TaskBuilder.SetResult(qualityEvent);
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Like the quality event machine, but it uses a ThresholdTransitionEvaluator, whose
        /// constructor takes the threshold first and then the definition.
        /// </summary>
        private struct ThresholdEventState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IQualityEventPS> TaskBuilder;

            public float Threshold;

            public IQualityDefPS Definition;

            public CollectorService Collector;

            public int Channel;

            public DateTime Start;

            public DateTime End;

            public CancellationToken CancelToken;

            private ThresholdTransitionEvaluator Evaluator;

            private global::System.Runtime.CompilerServices.TaskAwaiter Awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                CollectorService collector = this.Collector;
                IQualityEventPS qualityEvent;
                try
                {
                    global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                    if (state != 0)
                    {
                        // The argument order is threshold then definition, the reverse of
                        // ThresholdEventEvaluator's constructor.
                        Evaluator = new ThresholdTransitionEvaluator(Threshold, Definition);
                        awaiter = Evaluator.EvaluateAsync(collector, collector.Profile(), Channel, Start, End, CancelToken).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            int awaitState = 0;
                            state = awaitState;
                            this.State = awaitState;
                            Awaiter = awaiter;
                            TaskBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                        int runningState = -1;
                        state = runningState;
                        this.State = runningState;
                    }
                    awaiter.GetResult();
                    // Read only after the await has rethrown any failure, so Result reflects a
                    // finished evaluation.
                    qualityEvent = Evaluator.Result;
                }
                catch (Exception exception)
                {
                    State = -2;
                    Evaluator = null;
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                Evaluator = null;
                TaskBuilder.SetResult(qualityEvent);
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Runs a QualityTransitionEvaluator over Start to End for one channel and returns the list
        /// from GetTransitions.
        /// </summary>
        private struct QualityTransitionsState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IList<IQualityTransitionPS>> TaskBuilder;

            public IQualityDefPS Definition;

            public CollectorService Collector;

            public int Channel;

            public DateTime Start;

            public DateTime End;

            public CancellationToken CancelToken;

            private QualityTransitionEvaluator Evaluator;

            private global::System.Runtime.CompilerServices.TaskAwaiter Awaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                CollectorService collector = this.Collector;
                IList<IQualityTransitionPS> result;
                try
                {
                    global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                    // Any value other than 0 starts a new evaluation; 0 resumes after the
                    // evaluator's task completes.
                    if (state != 0)
                    {
                        Evaluator = new QualityTransitionEvaluator(Definition);
                        awaiter = Evaluator.EvaluateAsync(collector, collector.Profile(), Channel, Start, End, CancelToken).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            int awaitState = 0;
                            state = awaitState;
                            this.State = awaitState;
                            Awaiter = awaiter;
                            TaskBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                        int runningState = -1;
                        state = runningState;
                        this.State = runningState;
                    }
                    awaiter.GetResult();
                    // The transitions are taken after GetResult has completed, so an evaluation
                    // that failed never reaches this call.
                    result = Evaluator.GetTransitions();
                }
                catch (Exception exception)
                {
                    State = -2;
                    Evaluator = null;
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                Evaluator = null;
                TaskBuilder.SetResult(result);
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Holds one hop entry for use as a match predicate against other hop entries.
        /// </summary>
        private sealed class HostEntryFilter
        {
            public KeyValuePair<ushort, HostEntry> Entry;

            public HostEntryFilter()
            {
            }

            /// <summary>
            /// Compares only the HostEntry values through IsSameHost and ignores the ushort keys.
            /// Two hops with different numbers therefore match when they are the same host.
            /// </summary>
            internal bool Matches(KeyValuePair<ushort, HostEntry> other)
            {
                return Entry.Value.IsSameHost(other.Value);
            }
        }

        /// <summary>
        /// Produces a plain-text report for a time range. It opens a profile scope, exports the
        /// samples in the range, and writes the route from the last sample, the requested hosts,
        /// and the samples from the final hour.
        /// </summary>
        private struct ReportBuilderState : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> TaskBuilder;

            public CollectorService Collector;

            public DateTime Start;

            public DateTime End;

            public CancellationToken CancelToken;

            /// <summary>
            /// Accumulates the text and the hops. It is reset to default at both exits.
            /// </summary>
            private ReportBuffer Report;

            /// <summary>
            /// Null leaves out the hosts section entirely, while an empty array writes the header
            /// followed by the no-hosts line.
            /// </summary>
            public int[] HostIds;

            /// <summary>
            /// Scope handle from BeginScopeAsync. It stays open across the samples await and is
            /// disposed once that await completes or anything before it throws.
            /// </summary>
            private IDisposable Connection;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IDisposable> ConnectionAwaiter;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<Sample>> SamplesAwaiter;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                CollectorService collector = this.Collector;
                string result;
                try
                {
                    // States 0 and 1 are resume points; any other value starts by creating the
                    // text buffer and opening the scope.
                    if (state != 0 && state != 1)
                    {
                        Report.Text = new StringBuilder();
                        // The scope is opened with the report's format string and the start, end
                        // and host name as its arguments.
                        ConnectionAwaiter = collector.Profile().BeginScopeAsync(StringTable.GetReportScopeFormat(), new object[] { Start, End, collector.HostName() }).GetAwaiter();
                        if (!ConnectionAwaiter.IsCompleted)
                        {
                            state = 0;
                            this.State = 0;
                            TaskBuilder.AwaitUnsafeOnCompleted(ref ConnectionAwaiter, ref this);
                            return;
                        }
                    }
                    // Both a fresh start and a resume from state 0 collect the scope handle here.
                    // A resume from state 1 already holds it.
                    if (state != 1)
                    {
                        Connection = ConnectionAwaiter.GetResult();
                        ConnectionAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IDisposable>);
                        state = -1;
                        this.State = -1;
                    }

                    Sample[] samples;
                    try
                    {
                        if (state != 1)
                        {
                            // Fails before exporting when the profile has no samples at all.
                            if (!collector.Profile().GetSamples().Any())
                            {
                                throw new InvalidOperationException(StringTable.GetNoSamplesPrefix() + collector.HostName() + StringTable.GetNoSamplesRangeText() + Start.ToString() + StringTable.GetString115() + End);
                            }

                            var options = new ExportOptions();

                            // The export range is given to ExportOptions as raw tick counts of
                            // Start and End.
                            options.SetStartTicks(Start.Ticks);
                            options.SetEndTicks(End.Ticks);
                            SamplesAwaiter = collector.ExportSamplesAsync(options, 500000, CancelToken).GetAwaiter();

                            if (!SamplesAwaiter.IsCompleted)
                            {
                                // State stays 1 while suspended, so the finally block below does
                                // not dispose the scope during the export.
                                state = 1;
                                this.State = 1;
                                TaskBuilder.AwaitUnsafeOnCompleted(ref SamplesAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            state = -1;
                            this.State = -1;
                        }
                        samples = SamplesAwaiter.GetResult().ToArray();
                        SamplesAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<Sample>>);
                    }
                    finally
                    {
                        // Disposes the scope only when the method is not suspending: after the
                        // samples have arrived, or when the sample check, the export or GetResult
                        // throws. If the scope's own await failed, Connection is still null and
                        // nothing is disposed.
                        if (state < 0 && Connection != null)
                        {
                            Connection.Dispose();
                        }
                    }
                    // Drops the handle so the struct does not keep the disposed scope.
                    Connection = null;

                    Sample last = samples.LastOrDefault();
                    // An export that returns nothing throws the same message as the empty-profile
                    // check above.
                    if (last == null)
                    {
                        throw new InvalidOperationException(StringTable.GetNoSamplesPrefix() + collector.HostName() + StringTable.GetNoSamplesRangeText() + Start.ToString() + StringTable.GetString115() + End);
                    }
                    // The route comes from the last exported sample only; if it has no hops, the
                    // route header is written with no lines under it.
                    Report.Hops = last.Reference().GetHops();
                    Report.Text.AppendLine();
                    Report.Text.AppendLine();
                    Report.Text.AppendLine(StringTable.GetRouteHeader());
                    if (Report.Hops != null)
                    {
                        foreach (KeyValuePair<ushort, HostEntry> hop in Report.Hops)
                        {
                            // Each route line has the hop number padded to 4 characters, then the
                            // IP address padded to 16, then the host name.
                            Report.Text.Append(hop.Key.ToString().PadRight(4, ' '));
                            Report.Text.Append(hop.Value.IPAddress.ToString().PadRight(16, ' '));
                            Report.Text.AppendLine(hop.Value.HostName);
                        }
                    }
                    if (HostIds != null)
                    {
                        Report.Text.AppendLine(StringTable.GetHostsHeader());
                        if (HostIds.Length != 0)
                        {
                            for (int index = 0; index < HostIds.Length; index++)
                            {
                                // Hosts are looked up by id and numbered from 1 in array order,
                                // using the same column widths as the route lines.
                                IHost host = collector.GetHost(HostIds[index]);
                                Report.Text.Append((index + 1).ToString().PadRight(4, ' '));
                                Report.Text.Append(host.IPAddress.ToString().PadRight(16, ' '));
                                Report.Text.AppendLine(host.HostName);
                            }
                        }
                        else
                        {
                            Report.Text.AppendLine(StringTable.GetNoHostsText());
                        }
                    }
                    if (samples.Length != 0)
                    {
                        Report.Text.AppendLine();
                        Report.Text.AppendLine();
                        // The header is built from the first sample, even when that sample is
                        // older than the cutoff and is not itself written.
                        AppendSampleHeader(samples.First(), ref Report);
                        // Only the final hour is written. If the last sample is at 10:30, the
                        // cutoff is 9:30, so a sample at 9:29 is skipped and one at exactly 9:30
                        // is kept.
                        DateTime cutoff = samples.Last().Time().AddHours(-1d);
                        foreach (Sample sample in samples)
                        {
                            if (!(sample.Time() < cutoff))
                            {
                                AppendSampleLine(sample, ref Report);
                            }
                        }
                    }
                    result = Report.Text.ToString();
                }
                catch (Exception exception)
                {
                    State = -2;
                    // Reset at both exits so the completed struct drops the text buffer and the
                    // hops.
                    Report = default(ReportBuffer);
                    TaskBuilder.SetException(exception);
                    return;
                }
                State = -2;
                Report = default(ReportBuffer);
                TaskBuilder.SetResult(result);
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                TaskBuilder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Same predicate as HostEntryFilter: it matches hop entries by IsSameHost on their values
        /// and ignores the keys.
        /// </summary>
        private sealed class HostKeyFilter
        {
            public KeyValuePair<ushort, HostEntry> Entry;

            public HostKeyFilter()
            {
            }

            internal bool Matches(KeyValuePair<ushort, HostEntry> other)
            {
                return Entry.Value.IsSameHost(other.Value);
            }
        }

        private partial struct BuildReportStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Holds the same inputs as ReportBuilderState, with a PendingReport in place of its
            /// ReportBuffer.
            /// </summary>
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> TaskBuilder;

            public CollectorService Collector;

            public DateTime Start;

            public DateTime End;

            public CancellationToken CancelToken;

            /// <summary>
            /// Per-run accumulator for this machine, the counterpart of Report in
            /// ReportBuilderState.
            /// </summary>
            private PendingReport Pending;

            public int[] HostIds;

            /// <summary>
            /// Scope handle kept across awaits, in the same role as Connection in
            /// ReportBuilderState.
            /// </summary>
            private IDisposable Connection;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IDisposable> ConnectionAwaiter;

            private global::System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<Sample>> SamplesAwaiter;
        }
    }
}
