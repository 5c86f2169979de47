/*
 * Two Harmony hooks connect the game to postgame progression: one records the victory after
 * ReputationService.GameWon runs, and the other replaces the menu's move-on action while the
 * integration is active.
 */
using Cysharp.Threading.Tasks;
using Eremite;
using Eremite.Model;
using Eremite.Services;
using Eremite.View;
using Eremite.View.Popups;
using Eremite.View.HUD;
using Eremite.View.HUD.Result;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    [HarmonyPatch(typeof(ReputationService), "GameWon")]
    internal static class CaptureVictoryPatch { private static void Postfix() { if (GameIntegration.Ready) Progression.CaptureVictory(); } }

    [HarmonyPatch(typeof(GameMenuPopup), "MoveOn")]
    internal static class PostgameMoveOnPatch
    {
        /// <summary>
        /// Returning false skips the game's own MoveOn. Leave runs unawaited through Forget.
        /// </summary>
        private static bool Prefix()
        {
            if (!GameIntegration.Active) return true;
            Progression.Leave().Forget();
            return false;
        }
    }
}
