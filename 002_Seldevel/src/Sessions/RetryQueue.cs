/*
 * Keeps a shared list of email actions and sends each one once its retry time has come, from a
 * background loop the constructor starts. Under the list lock, the loop takes out the first item
 * that is due; if none is due, it passes a wait of 5 ms to one hour to signal.A. A failed send is
 * put back RetrySeconds later, unless its cause is a ConfigurationException. AddEmail and
 * RemoveEmail change the list under the same lock and then call signal.A.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sessions {
    class RetryQueue {
        private static readonly A.RetryDelay signal = new A.RetryDelay();
        private static readonly List<Seldevel.Alerts.Actions.SendEmail> pending = new List<Seldevel.Alerts.Actions.SendEmail>();

        public RetryQueue() {
            Task.Run(RetryLoop);
        }

        private async Task RetryLoop() {
            while (true) {
                Seldevel.Alerts.Actions.SendEmail email = null;
                DateTime nextRetry = DateTime.MaxValue;

                lock (pending) {
                    if (pending.Count > 0) {
                        foreach (Seldevel.Alerts.Actions.SendEmail item in pending) {
                            // The search stops at the first due item, so the earliest time is only
                            // complete when nothing is due, which is the only case that uses it.
                            if (item._nextRetry <= Utils.Clock.Now) {
                                email = item;
                                break;
                            }

                            if (nextRetry > item._nextRetry)
                                nextRetry = item._nextRetry;
                        }

                        if (email != null)
                            pending.Remove(email);
                    }
                }

                if (email == null) {
                    TimeSpan wait = TimeSpan.FromHours(1);
                    // The wait is clamped to 5 ms–1 h: a time 2 ms away gives 5 ms, one 10 minutes
                    // away gives 10 minutes, and an empty list (MaxValue) gives one hour.
                    if (nextRetry < Utils.Clock.Now + TimeSpan.FromMilliseconds(5))
                        wait = TimeSpan.FromMilliseconds(5);
                    else if (nextRetry < Utils.Clock.Now + wait)
                        wait = nextRetry - Utils.Clock.Now;

                    if (wait.TotalMilliseconds < 5)
                        wait = TimeSpan.FromMilliseconds(5);
                    if (wait.TotalHours > 1)
                        wait = TimeSpan.FromHours(1);

                    await signal.A(wait, default(CancellationToken));
                    continue;
                }

                try {
                    await email.SendEmailAsync();
                } catch (Exception ex) {
                    Exception error = ex;
                    // Unwraps nested AggregateException layers so the type check and logged
                    // message use the underlying cause.
                    while (error is AggregateException && error.InnerException != null)
                        error = error.InnerException;

                    // A ConfigurationException is not retried, so the email is dropped from the
                    // queue after logging.
                    bool retry = !(error is App.Core.ConfigurationException);

                    if (email.Alert != null) {
                        await email.Alert.WriteToAlertEventLogAsync(email, string.Concat(
                            App.Strings.StringTable.lv(),
                            error.Message,
                            retry ? string.Format(App.Strings.StringTable.lw(), email.RetrySeconds) : App.Strings.StringTable.lW()));
                    }

                    if (retry) {
                        email._nextRetry = Utils.Clock.Now + TimeSpan.FromSeconds(email.RetrySeconds);
                        lock (pending) {
                            pending.Add(email);
                        }
                    }
                }
            }
        }

        internal void AddEmail(Seldevel.Alerts.Actions.SendEmail f) {
            lock (pending) {
                // Duplicates are skipped so one email never has two entries.
                if (pending.IndexOf(f) >= 0)
                    return;

                pending.Add(f);
                signal.A();
            }
        }

        internal void RemoveEmail(Seldevel.Alerts.Actions.SendEmail f) {
            lock (pending) {
                pending.Remove(f);
                signal.A();
            }
        }
    }
}
