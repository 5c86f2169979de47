/*
 * Takes a one-time snapshot of what the progression panel is about to show after a win, as a
 * Harmony prefix on ShowProgress. It copies the panel's private gained currencies, completed goals
 * and seal-fragment count into the shared PostgameState. It also collects the names of unlockable
 * rewards for every level crossed between the panel's cached and saved states.
 */
using System.Collections.Generic;
using System.Linq;
using Eremite.Model.Meta;
using Eremite.View.HUD.Result;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame {
[HarmonyPatch(typeof(GameProgressionPanel), "ShowProgress")]
internal static class CaptureVictoryPresentation {
  private static void Prefix(GameProgressionPanel __instance) {
    var state = GameIntegration.State;
    // Runs only when a state exists and nothing has been captured yet, so repeated ShowProgress
    // calls keep the first snapshot.
    if (state == null || state.VictoryPresentationCaptured) return;
    var gained = (Dictionary<string, int>)AccessTools.Field(
      typeof(GameProgressionPanel), "gainedCurrency").GetValue(__instance);
    var goals = (List<string>)AccessTools.Field(
      typeof(GameProgressionPanel), "completedGoals").GetValue(__instance);
    // Copies are taken so later changes to the panel's own collections do not alter the stored
    // snapshot.
    state.VictoryCurrencies = new Dictionary<string, int>(gained);
    state.VictoryGoals = new List<string>(goals);
    state.VictorySealFragments = (int)GameIntegration.Call(
      __instance, "CalculateGainedSealFragments");
    var cached = AccessTools.Field(
      typeof(GameProgressionPanel), "cachedState").GetValue(__instance);
    var saved = AccessTools.Property(typeof(GameProgressionPanel), "SavedState")
                .GetValue(__instance, null);
    var cachedLevel = (int)AccessTools.Field(cached.GetType(), "level").GetValue(cached);
    var savedLevel = (int)AccessTools.Field(saved.GetType(), "level").GetValue(saved);
    // Walks only the levels gained in this run, for example cached level 3 and saved level 5 read
    // the models for levels 3 and 4, and keeps rewards flagged showUnlocking.
    for (int level = cachedLevel; level < savedLevel; level++) {
      var model = GameIntegration.Call(__instance, "GetLevelModel", level);
      var rewards = (MetaRewardModel[])AccessTools.Field(
        model.GetType(), "rewards").GetValue(model);
      state.VictoryUnlocks.AddRange(rewards.Where(r => r.showUnlocking)
        .Select(r => r.Name));
    }
    // Set last, so a state is marked captured only once every field above has been filled without
    // throwing.
    state.VictoryPresentationCaptured = true;
  }
}
}
