using System;
using System.IO;
using UnityEngine;

namespace Obmevik.ExpandedPostgame.Tests
{
    /// <summary>
    /// Loads the plug-in once per test run, as the mod loader does, and keeps what it logged.
    /// </summary>
    internal static class Host
    {
        private static string log;

        internal static string Load()
        {
            if (log != null) return log;
            var output = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try { new GameObject("BepInEx loader").AddComponent<Plugin>(); }
            finally { Console.SetOut(output); }
            return log = captured.ToString();
        }
    }
}
