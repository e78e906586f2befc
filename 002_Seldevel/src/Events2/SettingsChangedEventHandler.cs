/*
 * Awaitable callback for settings changes; combined handlers return only the last Task.
 */
using System.Threading.Tasks;
using Seldevel.Model;

namespace Events2;

public delegate Task SettingsChangedEventHandler(ISettingsChangedEventArgs e);
