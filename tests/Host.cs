using System;
using System.IO;
using ATS_API.Helpers;
using Eremite;
using UnityEngine;

namespace Obmevik.ExpandedPostgame.Tests
{
    /// <summary>
    /// Loads the plug-in once per test run, as the mod loader does, and keeps what it logged; starts
    /// the game as the example does.
    /// </summary>
    internal static class Host
    {
        private static string log, registration;

        internal static string Load() => log ??= Capture(() => new GameObject("BepInEx loader").AddComponent<Plugin>());

        /// <summary>
        /// The example's start: the plug-in loaded, the game's content and its init event (once per
        /// run), then a fresh settlement and a frame. Returns the registration's log and this start's.
        /// </summary>
        internal static string Start(bool ironman = false, bool tutorial = false, bool sealedBiome = false, int prestige = 0)
        {
            Load();
            EngineHost.Errors.Clear();
            registration ??= Capture(() => { GameHost.LoadContent(); EventBus.OnInitReferences.Invoke(); });
            return registration + Capture(() => { GameHost.StartSettlement(ironman, tutorial, sealedBiome, prestige); GameHost.Frame(); });
        }

        private static string Capture(Action action)
        {
            var output = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try { action(); }
            finally { Console.SetOut(output); }
            return captured.ToString();
        }
    }
}
