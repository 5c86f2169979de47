/*
 * Keeps a list of glade states for the current settlement, stored in the mod's settlement save
 * under gladeHistory. Bind loads the list, merges in the world's glades and exploration glades,
 * and writes it back. Capture replaces or appends by key, and a postfix on RevealGlade captures
 * each revealed glade while GameIntegration.State is set. AddLegacyCounts adds estimates for
 * glades that the stats count as discovered but the list lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ATS_API.SaveLoading;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using HarmonyLib;

namespace Obmevik.ExpandedPostgame {
    static class GladeHistory {
        internal static List<GladeState> All = new List<GladeState>();

        static string Key(GladeState g) {
            // Glades match by their first field, so (12, 7) gives 12:7; a glade with no fields
            // falls back to its model name.
            return g.fields.Count == 0 ? g.model : g.fields[0].x + ":" + g.fields[0].y;
        }

        internal static void Bind() {
            var save = ModdedSaveManager.GetSaveData(GameIntegration.Id).CurrentSettlement;
            All = SavedValueReader.Read<List<GladeState>>(save.GetValue("gladeHistory"));
            foreach (var glade in GameIntegration.G.StateService.World.glades) Capture(glade);
            foreach (var glade in GameIntegration.G.StateService.World.gladesExploration) Capture(glade.glade);
            save.SetValue("gladeHistory", All);
        }

        internal static void Capture(GladeState g) {
            int index = All.FindIndex(old => Key(old) == Key(g));
            if (index >= 0) All[index] = g;
            else All.Add(g);
        }

        internal static void AddLegacyCounts(ref int total, ref int done, ref int forbidden, ref int forbiddenDone) {
            var stats = GameIntegration.G.StateService.Stats;
            foreach (var level in new[] { DangerLevel.Dangerous, DangerLevel.Forbidden }) {
                int known = All.Count(g => g.wasDiscovered && g.dangerLevel == level);
                int hidden = Math.Max(0, stats.gladesDiscovered.Count(g => g.level == level) - known);
                if (hidden == 0) continue;
                int knownResolved = stats.relicsResolved.Count(r => r.isGladeEvent && GameIntegration.Models.GetRelic(r.model).dangerLevel == level);
                // Counts calming, unblocked relics in known glades that have no unfinished
                // investigation building on their field.
                int evaluatedKnown = All.Where(g => g.wasDiscovered && g.dangerLevel == level).Sum(g => g.relics.Count(r => !r.blocked && OutpostActions.IsCalmingEvent(GameIntegration.Models.GetRelic(r.name)) && !GameIntegration.G.BuildingsService.Relics.Values.Any(b => b.state.field == r.field && !b.state.investigationFinished)));
                // For example, 5 forbidden glades in stats with 3 known gives hidden 2; 4 resolved
                // events against 3 evaluated known ones gives hiddenDone 1, and the result is
                // never more than hidden.
                int hiddenDone = Math.Min(hidden, Math.Max(0, knownResolved - evaluatedKnown));
                total += hidden;
                done += hiddenDone;
                if (level == DangerLevel.Forbidden) {
                    forbidden += hidden;
                    forbiddenDone += hiddenDone;
                }
            }
        }
    }

    [HarmonyPatch(typeof(GladesService), nameof(GladesService.RevealGlade))]
    static class RetainRevealedGlades {
        static void Postfix(GladeState glade) { if (GameIntegration.State != null) GladeHistory.Capture(glade); }
    }
}
