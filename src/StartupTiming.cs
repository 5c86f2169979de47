/*
 * Runs one startup step and logs its elapsed milliseconds. The log is written in finally, so it
 * appears even when the step throws.
 */
using System;
using System.Diagnostics;

namespace Obmevik.ExpandedPostgame
{
    internal static class StartupTiming
    {
        internal static void Run(string label, Action action)
        {
            var watch = Stopwatch.StartNew();
            try { action(); }
            finally { Plugin.Instance.Log("Startup: " + label + " took " + watch.ElapsedMilliseconds.ToString() + " ms"); }
        }
    }
}
