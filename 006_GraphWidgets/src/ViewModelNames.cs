global using TraceRow = App.Common.GridRow;
global using ColumnDefCollection = CacheEntries.RecordConfiguration;
global using ColumnSet = CacheEntries.RecordConfiguration;
global using GraphViewModel = Sessions.MonitorContext;
global using TraceWindowViewModel = Sessions.TraceSession;
global using SummaryViewModel = Sessions.TraceSession2;
global using HostStatListViewModel = CacheEntries.HostInfo;
