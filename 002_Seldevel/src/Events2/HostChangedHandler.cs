using Seldevel.Controller;

namespace Events2;

/// <summary>
/// A function to call when the persistence mode of cell IPAddress is to be changed
/// </summary>
/// <param name="args">A collection of <see cref="ISessionPersistenceModeChangedEventArgs"/>s and details about how the collector changed</param>
public delegate void HostChangedHandler(ISessionPersistenceModeChangedEventArgs args);
