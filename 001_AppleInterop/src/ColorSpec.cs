// The macOS drawing code (001) names some types differently from the engine and the application; one type each,
// the other name pointing at it:
//   ColorSpec     = Events.ColorValue           (a colour: f/G/g/H channels)
//   StrokeTheme   = D.BrushStyle                (the latency bands of an appearance)
//   FillTheme     = D.PenStyle                  (the marks of a row's latency graph)
//   SampleValue   = App.Common.Reading          (a neighbouring hop: its latency and its row distance)
//   SampleHistory = App.Common.HostLatencyTracker (one host's time-graph data)
global using ColorSpec = Events.ColorValue;
global using StrokeTheme = D.BrushStyle;
global using FillTheme = D.PenStyle;
global using SampleValue = App.Common.Reading;
global using SampleHistory = App.Common.HostLatencyTracker;
