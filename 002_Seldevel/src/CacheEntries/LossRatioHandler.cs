/*
 * Void callback that reports a host entry with its float loss ratio.
 */
using Collector;

namespace CacheEntries;

public delegate void LossRatioHandler(HostEntry hopChunks, float lossRatio);
