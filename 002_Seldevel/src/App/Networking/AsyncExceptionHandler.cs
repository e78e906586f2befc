using System;

namespace App.Networking;

/// <summary>
/// Use to handle <see cref="Exception"/>s that occur asynchronously
/// </summary>
/// <param name="ex">Exception to process</param>
/// <param name="print">Print any relevant information to the console or status bar</param>
public delegate void AsyncExceptionHandler(Exception ex, bool print = false);
