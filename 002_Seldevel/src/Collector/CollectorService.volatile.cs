/*
 * Serves sample reads and comment edits for the collector by combining the in-memory buffer
 * reached through Profile() with queries sent through Session(). GetSamplesReverseChrono reads the
 * newest part of a range from that buffer while holding a handle from Profile().A, records the
 * range in Records, and fills the older part from the session. GetSamples and GetWindowedSamples
 * both fetch through A; the windowed version walks backward from the end of the data returned by
 * GetDataTemporalsAsync. Status and comment changes reach their subscribers by awaiting the
 * registered handlers in turn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Linq;
using App.Strings;
using CacheEntries;
using Events;
using Events2;
using Newtonsoft.Json;
using Remoting;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using DataPoint = Collector.CommentRecord;

namespace Collector
{
    public partial class CollectorService : RemotableService, ICollector
    {
        public async Task<List<Sample>> GetSamplesReverseChrono(DateTime Start, DateTime End, CancellationToken CancellationToken)
        {
            List<Sample> result = null;

            // Get data temporals
            var dataTemporals = await GetDataTemporalsAsync();

            // Ranges ending after this cutoff, aeP hours before the end of the data, are loaded
            // before reading; the load starts no earlier than the cutoff.
            var limit = dataTemporals.End.AddHours(-aeP);

            var rangeLoaded = false;

            if (End.AddMinutes(2.0) > Profile().b() && End > limit)
            {
                await EnsureSampleRangeLoadedAsync(Start < limit ? limit : Start, End, 0, -1, CancellationToken);
                rangeLoaded = true;
            }

            if (End > Profile().b())
            {
                // The handle stays held while the buffer is read and is released in the finally
                // block, even if the read throws.
                IDisposable disposable = await Profile().A(StringTable.NQ());

                try
                {
                    Profile().D().A(Start, End, out var start, out var start2);
                    // A negative first index is clamped to 0; a non-positive end index means
                    // nothing in range is buffered, so result stays null.
                    if (start < 0)
                    {
                        start = 0;
                    }

                    if (start2 > 0)
                    {
                        result = new List<Sample>(start2 - start);

                        if (!rangeLoaded)
                        {
                            lock (Records)
                            {
                                // Unless the range was just loaded, any records starting after
                                // Start are replaced by one record running from Start to the
                                // current time.
                                Records.RemoveAll(record => record.Start > Start);
                                Records.Add(new DateRange
                                {
                                    End = Clock.UtcNow,
                                    Start = Start
                                });
                            }
                        }

                        result.AddRange(Profile().D().c()
                            .Skip(start)
                            .Take(start2 - start + 1));
                    }

                    // End is clipped to Profile().b(), so the session query below only covers the
                    // span before the buffered data.
                    End = Profile().b() < End ? Profile().b() : End;
                }
                finally
                {
                    disposable?.Dispose();
                }
            }

            if (Start >= Profile().b())
            {
                return result ?? new List<Sample>();
            }

            // Older samples come from the session, between Start and the clipped End.
            var listC = await Session().A(Profile(), HostSet(), Start, End, CancellationToken);

            if (result == null)
            {
                return listC;
            }

            if (listC.Any())
            {
                var lastTime = listC.Last().Time;

                var overlap = 0;
                // Counts leading buffered samples that are no later than the last session sample.
                // For example, with a last session time of 10:05 and buffered times 10:04, 10:05
                // and 10:06, overlap is 2, so only 10:06 stays after the session list.
                for (; overlap < result.Count && result[overlap].Time <= lastTime; overlap++)
                {
                }

                if (overlap > 0)
                {
                    result.RemoveRange(0, overlap);
                }

                result.InsertRange(0, listC);
            }

            return result;
        }

        public async Task<IEnumerable<Sample>> GetSamples(ExportOptions Range, CancellationToken CancellationToken, int MaxCount)
        {
            IEnumerable<Sample> result;

            if (Range == null)
            {
                var start = StartedAt();

                // Get data temporals
                var dataTemporals = await GetDataTemporalsAsync();

                result = await A(start, dataTemporals.End, CancellationToken);
            }
            else
            {
                result = await A(new DateTime(Range.A()), new DateTime(Range.a()), CancellationToken);
            }

            // The cap applies before the IsFlagged filter, so fewer than MaxCount samples can be
            // returned.
            if (MaxCount > 0)
            {
                result = result.Take(MaxCount);
            }

            return result.Where(sample => sample.IsFlagged);
        }

        public async Task<IEnumerable<Sample>> GetWindowedSamples(int Limit, CancellationToken CancellationToken)
        {
            DateTime end;

            List<Sample> result;

            // A Limit of -1 returns the whole span from the data start to the data end.
            if (Limit == -1)
            {
                var first = await GetDataTemporalsAsync();
                end = first.Start;

                var last = await GetDataTemporalsAsync();

                return await A(end, last.End, CancellationToken);
            }

            var timeSpan = TraceWindow;

            // The window size is a third of Limit times TraceWindow, kept between 1 hour and 5
            // days. For example, Limit 300 with a 60-second TraceWindow gives 6000 s, which is 100
            // minutes; Limit 30 gives 10 minutes, which is raised to 1 hour.
            var window = TimeSpan.FromSeconds(Limit * timeSpan.TotalSeconds / 3.0);
            if (window < TimeSpan.FromHours(1.0))
            {
                window = TimeSpan.FromHours(1.0);
            }

            if (window > TimeSpan.FromDays(5.0))
            {
                window = TimeSpan.FromDays(5.0);
            }

            // Get data temporals
            var dataTemporals = await GetDataTemporalsAsync();

            end = dataTemporals.End;

            result = new List<Sample>();

            var windowStart = end;

            // Walks backward one window at a time until the data start is reached or Limit samples
            // have been gathered.
            while (windowStart > (await GetDataTemporalsAsync()).Start && result.Count < Limit)
            {
                windowStart = end - window;

                var start = windowStart;

                var dataTemporals2 = await GetDataTemporalsAsync();

                if (start < dataTemporals2.Start)
                {
                    var dataTemporals3 = await GetDataTemporalsAsync();

                    windowStart = dataTemporals3.Start;
                }

                var samples = await A(windowStart, end, CancellationToken);
                // Older windows are inserted at the front, so the list stays in ascending time
                // order.
                result.InsertRange(0, samples);

                // The next window ends one tick before this one starts, so the same instant is
                // never fetched twice.
                end = windowStart.AddTicks(-1L);

                windowStart = end;
            }

            if (result.Count > Limit)
            {
                // Keeps the newest Limit samples. The IsReady filter runs afterward, so the result
                // can still be shorter than Limit.
                result = result.Skip(result.Count - Limit)
                    .Take(Limit)
                    .ToList();
            }

            result = result.Where(sample => sample.IsReady).ToList();

            return result;
        }

        public async Task RaiseStatusChangedAsync(CollectorAction CollectorAction, bool FirstTimeStarted = false)
        {
            Seldevel.Controller.CollectorStatusEventArgs ev = new Seldevel.Controller.CollectorStatusEventArgs
            {
                Action = CollectorAction,
                CollectorID = UserName(),
                NewStatus = Status(),
                FirstTimeStarted = FirstTimeStarted
            };

            if (statusUpdated != null)
            {
                // statusUpdated is awaited before any completed handler runs.
                await statusUpdated(ev, this);
            }

            if (completed == null)
            {
                return;
            }

            // Each handler is invoked and awaited one after another, because invoking the
            // multicast delegate directly would only return the last handler's task. Handlers that
            // are not StatusChangedHandler, or that return null, are skipped.
            foreach (var invocation in completed.GetInvocationList())
            {
                var task = (invocation as StatusChangedHandler)?.Invoke(ev);
                if (task != null)
                {
                    await task;
                }
            }
        }

        [MessageAsync(MessagePriority.Background, ThreadContext.Fork)]
        public async Task<IComment> ApplyCommentAsync(IComment Comment, CommentAction Action = CommentAction.Create)
        {
            // When IsReady() is true, the call throws before any change is made.
            if (IsReady())
            {
                throw new RequiresImportToStartException();
            }
            DataPoint eventData = null;
            if (Action == CommentAction.Create)
            {
                eventData = Profile().d().A(Comment.Date, Comment.Contents);
            }
            else if (Action == CommentAction.Update)
            {
                eventData = Profile().d().A(Comment.CommentID, Comment.Contents);
                eventData.A(Comment.Date);
            }
            else if (Action == CommentAction.Delete)
            {
                eventData = Profile().d().a(Comment.CommentID);
            }
            // An action other than Create, Update or Delete leaves eventData null, so nothing is
            // sent or raised and null is returned.
            if (eventData != null)
            {
                var dataPoint = Comment as DataPoint;
                if (dataPoint != null)
                {
                    eventData.a(dataPoint.C());
                }
                await Session().A(eventData);

                // In Sentinel mode, true is posted to StatusBroadcast after the session call
                // completes.
                if (Mode == CollectorMode.Sentinel)
                {
                    StatusBroadcast.Post<bool>(true);
                }

                if (connected != null)
                {
                    await connected(new CommentChangedArgs
                    {
                        Action = Action,
                        Comment = eventData,
                        CollectorID = UserName()
                    });
                }
            }

            return eventData;
        }
    }
}
