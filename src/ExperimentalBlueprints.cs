/*
 * Adds a paid "experimental" blueprint pick to the reputation reward flow, plus a Fertile Soil
 * building that can be one of its rewards. Buy charges amber and calls the game's GrantWildPick
 * with Granting set. The TrackExperimentalGrant prefix then records in the postgame state whether
 * that grant was experimental. When the head of that queue is experimental, the CreateNextPicks
 * patch builds the pick from Roll instead of the game's own options. SetRewardAsPicked consumes
 * the queue head. While such a pick is on screen, Current blocks reroll and extend, and option
 * validation keeps only experimental, still-locked buildings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class ExperimentalBlueprints : Serviceable
    {
        /// <summary>
        /// Register checks this name so it never adds the model twice, and FertileSoilDragPlacement
        /// matches on it to swap in drag placement.
        /// </summary>
        internal const string SoilName = "obmevik.expandedpostgame_FertileSoil";
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// Fixed model names Eligible may offer, alongside geyser and renewable-camp buildings; a
        /// name with no model in Settings.Buildings is never offered.
        /// </summary>
        static readonly string[] pool = { "Homestead", "Rainpunk Foundry", "Finesmith", SoilName, LumberjackHut.Name, DeepMine.Name };
        /// <summary>
        /// True only while Buy is inside GrantWildPick, so TrackExperimentalGrant can queue this
        /// mod's grants as experimental and any other wild pick as a plain one.
        /// </summary>
        internal static bool Granting;

        internal static bool Current
        {
            // The queue is reconciled against wildPicksLeft before its head is read. An empty
            // queue gives false through FirstOrDefault, so an ordinary wild pick is never treated
            // as experimental.
            get
            {
                if (!GameIntegration.Active) return false;
                ReputationRewardsState state = GameIntegration.G.StateService.ReputationRewards;
                GameIntegration.State.ReconcileBlueprintQueue(state.wildPicksLeft);
                return state.currentPick?.isWild == true
                    && GameIntegration.State.ExperimentalBlueprintQueue.FirstOrDefault();
            }
        }

        internal static void Register()
        {
            // Guards against a second registration, which would append a duplicate model under the
            // same name.
            if (Settings.Buildings.Any(b => b.Name == SoilName))
            {
                return;
            }
            // Starts from a copy of an existing spawner model and then overrides its cost, build
            // speed, terrain and effect.
            SpawnerModel fern = (SpawnerModel)Settings.GetBuilding("Biome Grass Spawner");
            SpawnerModel model = UnityEngine.Object.Instantiate(fern);
            model.name = SoilName;
            model.initiallyEssential = false;
            model.canBePicked = false;
            model.dlc = DLCType.Base;
            model.maxAmount = 0;
            model.requiredGoods = new[] { new GoodRef { good = GameIntegration.Good("Dye"), amount = 10 } };
            model.blockRequiredGoodsScaling = true;
            model.constructionPerSec = 1f / 30f;
            model.maxBuilders = 1;
            model.allowedTerrains = new[] { FieldType.Grass };
            model.size = Vector2Int.one;
            model.repeatable = true;
            var grow = ScriptableObject.CreateInstance<Eremite.Model.Effects.SpawnFertileSoilOnEffectModel>();
            grow.name = SoilName + "_Grow";
            model.effects = new EffectModel[] { grow };
            model.displayName = ATS_API.Localization.LocalizationManager.ToLocaText(GameIntegration.Id, "FertileSoil", "displayName", "Fertile Soil", SystemLanguage.English);
            AccessTools.Field(typeof(BuildingModel), "description").SetValue(model, ATS_API.Localization.LocalizationManager.ToLocaText(GameIntegration.Id, "FertileSoil", "description", "Enrich one tile with dye to create permanent fertile soil. Requires a farm field to grow crops.", SystemLanguage.English));
            // The prefab copy is parented under an inactive holder, so it stays out of the live
            // scene and serves only as a template.
            GameObject holder = new GameObject("Fertile Soil Prefab");
            holder.transform.SetParent(Plugin.Instance.transform, false);
            holder.SetActive(false);
            model.prefab = UnityEngine.Object.Instantiate(fern.prefab, holder.transform);
            // Points the copied prefab back at the new model instead of the spawner it was cloned
            // from.
            model.prefab.model = model;
            Settings.Buildings = Settings.Buildings.Concat(new[] { model }).ToArray();
            // Appending changes the building list, so the private cache inside buildingsCache is
            // nulled to drop its copy of the old list.
            var cache = AccessTools.Field(typeof(Settings), "buildingsCache").GetValue(Settings);
            AccessTools.Field(cache.GetType(), "cache").SetValue(cache, null);
        }

        static IEnumerable<BuildingModel> Eligible
        {
            get
            {
                // A building qualifies when it is in the pool, is a geyser blueprint, or is a
                // renewable-camp kind with at least one node. It must also be accessible and not
                // yet unlocked, so unlocking a reward removes it from later rolls.
                return Settings.Buildings.Where(b => (pool.Contains(b.Name) || GeyserBlueprints.Names.Contains(b.Name)
                    || SustainableCamps.Kinds.Any(k => k.Name == b.Name && SustainableCamps.Nodes(k).Length > 0))
                    && b.HasAccessTo() && !GameIntegration.G.GameContentService.IsUnlocked(b));
            }
        }

        /// <summary>
        /// Each card already queued takes one eligible building, so another is sold only while
        /// more buildings than queued cards are eligible.
        /// </summary>
        internal static bool Available => Eligible.Count() > GameIntegration.State.ExperimentalBlueprintQueue.Count(experimental => experimental);

        internal static List<ReputationReward> Roll()
        {
            // Shuffles by random sort keys and keeps up to three, so fewer than three are returned
            // when fewer are eligible. The "Experimental" set tag is what
            // ValidateExperimentalOptions keeps.
            return Eligible.OrderBy(_ => random.Next()).Take(3)
                .Select(b => new ReputationReward { building = b.Name, set = "Experimental" }).ToList();
        }

        internal static void Buy()
        {
            if (!GameIntegration.HasOutpost) return;
            PostgameState state = GameIntegration.State;
            // The price key is the same "experimental" entry that is incremented in Purchases
            // below.
            int price = OutpostActions.Price("experimental", 150, false);
            GoodModel amber = GameIntegration.Good("Amber");
            if (GameIntegration.G.StorageService.GetAmount(amber.Name) < price)
            {
                GameIntegration.Message = "Not enough amber.";
                return;
            }
            // Returns without charging or a message when no building is left for another card.
            if (!Available)
            {
                return;
            }
            // Granting is reset in finally, so an exception from GrantWildPick cannot leave later
            // grants marked as experimental.
            Granting = true;
            try
            {
                GameIntegration.G.ReputationRewardsService.GrantWildPick();
            }
            finally
            {
                Granting = false;
            }
            // Amber is charged only after the grant returns, so a throwing grant costs nothing.
            GameIntegration.G.StorageService.Remove(new Good(amber.Name, price), StorageOperationType.Base);
            PostgameOrders.Spend(price);
            state.Purchases["experimental"] = OutpostActions.Count("experimental") + 1;
            SoundsManager.PlaySoundEffect(Sounds.TraderTransactionCompleted);
            GameIntegration.Message = "";
        }
    }

    /// <summary>
    /// Runs before every wild grant, experimental or not, so the queue gets one entry per grant in
    /// grant order.
    /// </summary>
    [HarmonyPatch(typeof(ReputationRewardsService), "GrantWildPick")]
    internal static class TrackExperimentalGrant
    {
        static void Prefix()
        {
            if (!GameIntegration.Active) return;
            GameIntegration.State.QueueBlueprint(ExperimentalBlueprints.Granting, GameIntegration.G.StateService.ReputationRewards.wildPicksLeft);
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "CreateNextPicks")]
    internal static class GenerateExperimentalPick
    {
        /// <summary>
        /// Returning true lets the game build its normal pick. The experimental pick is used only
        /// when the queue head is experimental and no regular rewards are waiting; otherwise the
        /// experimental pick waits until they are collected.
        /// </summary>
        static bool Prefix(ReputationRewardsService __instance, ref ReputationPickState __result)
        {
            if (!GameIntegration.Active)
            {
                return true;
            }
            GameIntegration.State.ReconcileBlueprintQueue(GameIntegration.G.StateService.ReputationRewards.wildPicksLeft);
            if (!GameIntegration.State.ExperimentalBlueprintQueue.FirstOrDefault())
            {
                return true;
            }
            if ((int)GameIntegration.Call(__instance, "CountRegularRewardsToCollect") > 0)
            {
                return true;
            }
            __result = (ReputationPickState)GameIntegration.Call(
                __instance, "CreatePickWith", ExperimentalBlueprints.Roll(), true);
            return false;
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "SetRewardAsPicked")]
    internal static class ConsumeExperimentalPick
    {
        /// <summary>
        /// Whether the current pick is wild is captured before the game's method runs, and the
        /// postfix acts on that captured value.
        /// </summary>
        static void Prefix(out bool __state)
        {
            __state = GameIntegration.Active
                && GameIntegration.G.StateService.ReputationRewards.currentPick?.isWild == true;
        }

        static void Postfix(bool __state)
        {
            if (__state && GameIntegration.State.ExperimentalBlueprintQueue.Count > 0)
            {
                GameIntegration.State.ConsumeQueuedBlueprint();
            }
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "CanAffordReroll")]
    internal static class ExperimentalNoReroll
    {
        /// <summary>
        /// The Can check greys out the option, and the matching prefix below also blocks the action
        /// if it is invoked anyway.
        /// </summary>
        static void Postfix(ref bool __result)
        {
            if (ExperimentalBlueprints.Current)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "Reroll")]
    internal static class ExperimentalRerollGuard
    {
        static bool Prefix()
        {
            return !ExperimentalBlueprints.Current;
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "CanExtend")]
    internal static class ExperimentalNoExtend
    {
        static void Postfix(ref bool __result)
        {
            if (ExperimentalBlueprints.Current)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "Extend")]
    internal static class ExperimentalExtendGuard
    {
        static bool Prefix()
        {
            return !ExperimentalBlueprints.Current;
        }
    }

    [HarmonyPatch(typeof(ReputationRewardsService), "ValidateCurrentOptions")]
    internal static class ValidateExperimentalOptions
    {
        static bool Prefix()
        {
            if (!ExperimentalBlueprints.Current)
            {
                return true;
            }
            ReputationPickState state = GameIntegration.G.StateService.ReputationRewards.currentPick;
            // Drops any option not tagged "Experimental" or already unlocked, then tops up to
            // three from a fresh roll while skipping duplicates. Example: if one of three options
            // was unlocked, two remain, and the first rolled building not already listed becomes
            // the third. Returning false skips the game's own validation.
            state.options.RemoveAll(r => r.set != "Experimental"
                || GameIntegration.G.GameContentService.IsUnlocked(GameIntegration.Models.GetBuilding(r.building)));
            foreach (ReputationReward option in ExperimentalBlueprints.Roll())
            {
                if (state.options.Count < 3 && !state.options.Any(r => r.building == option.building))
                {
                    state.options.Add(option);
                }
            }
            return false;
        }
    }
}
