using System;
using System.Threading.Tasks;
using Seldevel.Alerts;

namespace Events2;

/// <summary>
/// Handles release of alerts silence and acknowledge states
/// </summary>
/// <param name="alertInstance">The alert being released</param>
/// <param name="releaseMode">The purporse the release serves</param>
/// <param name="releaseTime">A time after which the reason for releasing has been met (and likely passed)</param>
public delegate Task AlertReleaseHandler(Alert alertInstance, AlertState releaseMode, DateTime releaseTime);
