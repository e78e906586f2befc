// The engine statistic definitions as the helper-service connection names them (AppDelegate.4).
global using HostStatCatalog = CacheEntries.HostInfo;
