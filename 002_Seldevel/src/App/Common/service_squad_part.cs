/*
 * Declares shared callback signatures, a scan-hub contract, a rectangle struct and small state
 * enums. None of these types holds logic, so behavior comes from whatever implements or invokes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DataCollection;
using Events2;
using Jint;
using Seldevel.Model;

namespace App.Common {
  public delegate void EngineEventHandler(Engine engine, ResourceLoader loader, ResourceContext context);

  public delegate void ErrorHandler(string message, Exception exception);

  public interface IEventHub {
    int TargetCount { get; }
    Task ScanTask { get; }
    string CurrentHost { get; }
    event ProgressChangedEventHandler ProgressChanged;
    event TextReceivedHandler TextReceived;
    event ErrorHandler ErrorOccurred;
    event TextChangedHandler TextChanged;
    CancellationTokenSource Cancellation { get; }
  }

  /// <summary>
  /// Holds four edge coordinates, not a size. As a struct it is copied on assignment, and nothing
  /// here keeps Left at or below Right.
  /// </summary>
  public struct Bounds {
    public double Left;
    public double Top;
    public double Right;
    public double Bottom;
  }

  public enum ToggleState {
    Off = 0,
    On = 1,
  }

  public delegate void BatchCompletedHandler(int packetsSentThisSecond, Dictionary<int, GridRow> hosts, float estimatedSecondUntilNextOne, bool allPending);

  public enum Trend {
    Decreasing = -1,
    Neutral = 0,
    Increasing = 1,
    /// <summary>
    /// Stable is 2, outside the -1 to 1 sign range the other three follow, so a sign-based
    /// comparison never produces it.
    /// </summary>
    Stable = 2,
  }

  /// <summary>
  /// An omitted delay is default(TimeSpan), which is TimeSpan.Zero.
  /// </summary>
  public delegate void DelayedActionHandler(Action action, TimeSpan delay = default(TimeSpan));

  public delegate void TextReceivedHandler(string text);

  public delegate void TextChangedHandler(string text);

  public delegate void ObjectHandler(object value);

  public delegate bool HostFilter(IHost host, string filter);

  public delegate void HostIndexHandler(IHost host, int index);
}
