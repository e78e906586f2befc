namespace App.Core
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Timers;

  public class Debouncer
  {
    private readonly Action<string, string> callback;
    private readonly TimeSpan maxWait;
    private readonly TimeSpan interval;
    private readonly Dictionary<string, DebounceEntry> entries = new();
    private object sync = new();

    public Debouncer(TimeSpan maxWait, TimeSpan interval, Action<string, string> callback)
    {
      this.maxWait = maxWait;
      this.interval = interval;
      this.callback = callback;
    }

    private void InvokeCallback(string key, string value)
    {
      try
      {
        this.callback.Invoke(key, value);
      }
      catch (Exception ex)
      {
        Console.WriteLine(br.Messages.A() + ex.Message);
      }
    }

    public void Debounce(string value, string key)
    {
      lock (this.sync)
      {
        if (!this.entries.TryGetValue(key, out var entry))
        {
          entry = new DebounceEntry();
          _ = Task.Delay(this.maxWait).ContinueWith((task) =>
          {
            this.Flush(key);
          });
          entry.SetTimer(new Timer(this.interval.TotalMilliseconds));
          entry.GetTimer().Elapsed += (object? _, ElapsedEventArgs _) =>
          {
            this.Flush(key);
          };
          entry.GetTimer().AutoReset = false;
          this.entries[key] = entry;
          this.InvokeCallback(key, value);
        }

        entry.GetPendingKeys().Add(value);
        entry.GetTimer().Stop();
        entry.GetTimer().Start();
      }
    }

    private void Flush(string key)
    {
      lock (this.sync)
      {
        if (this.entries.TryGetValue(key, out var entry) && entry.GetPendingKeys().Count > 0)
        {
          string joined = string.Join(br.Messages.a(), entry.GetPendingKeys());
          this.InvokeCallback(key, joined);
          entry.GetPendingKeys().Clear();
        }
      }
    }

    private class DebounceEntry
    {
      private HashSet<string> pendingKeys = new();
      public HashSet<string> GetPendingKeys()
      {
        return this.pendingKeys;
      }

      public void SetPendingKeys(HashSet<string> value)
      {
        this.pendingKeys = value;
      }

      private Timer timer;
      public Timer GetTimer()
      {
        return this.timer;
      }

      public void SetTimer(Timer value)
      {
        this.timer = value;
      }
    }
  }
}
