/*
 * Writes a verbose line when a scope is entered and, on the first Dispose, stops its stopwatch and
 * writes a debug line with the elapsed milliseconds. Wrapped in a using block, the two lines
 * bracket the block's run time.
 */
using System;
using System.Diagnostics;
using BelsaTra.Utils;

namespace BelsaTra.BaseServices.DebugUtils
{
    /// <summary>
    /// Logs entering and leaving a scope and the time spent in it: using (new ScopedTraceNET("name")) { ... }
    /// </summary>
    public class ScopedTraceNET : IDisposable
    {
        private readonly string scopeName;
        private readonly Stopwatch stopwatch;
        /// <summary>
        /// Makes Dispose idempotent: a second call writes no second leave line.
        /// </summary>
        private bool disposed;

        public ScopedTraceNET(string scopeName)
        {
            this.scopeName = scopeName;
            Logger.Instance().WriteLog(LogLevels.VERBOSE, "enter " + scopeName);
            // Started after the enter line is written, so that line's cost is not part of the
            // measured time.
            stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            stopwatch.Stop();
            Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("leave {0} after {1} ms", scopeName, stopwatch.ElapsedMilliseconds));
        }
    }
}
