/*
 * Connects the mod to the running game. Tick binds a per-settlement PostgameState from mod save
 * data whenever the game state object changes. It starts the postgame after an eligible victory,
 * then advances expedition, orders and cycle time every frame, with slower refresh work throttled
 * to four times a second. RegisterOutpost builds the Citadel Outpost model from the Academy and
 * registers the mod's other content. The reputation patches route all reputation into the postgame
 * total while Active.
 */
using System;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD.Orders;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class GameIntegration : Serviceable
    {
        internal const string Id = "obmevik.expandedpostgame";
        internal const string OutpostName = "obmevik.expandedpostgame_CitadelOutpost";
        /// <summary>
        /// Null until Tick binds a game, and cleared again whenever no game is loaded.
        /// </summary>
        internal static PostgameState State;
        internal static InstitutionModel Outpost;
        internal static bool WindowOpen;
        internal static string Message;
        /// <summary>
        /// Tick compares the live state object against this to detect a new or loaded game and
        /// rebind.
        /// </summary>
        static GameState boundGame;
        static ATS_API.SaveLoading.ModSaveData save;
        static PostgameHud hud;
        /// <summary>
        /// Unscaled time at which the next throttled refresh may run; 0 forces one on the next tick
        /// after rebinding.
        /// </summary>
        static float refreshAt;

        /// <summary>
        /// Null outside an active game, so every user goes through Ready or Active first.
        /// </summary>
        internal static Eremite.Services.IGameServices G => GameController.IsGameActive ? GameController.Instance?.GameServices : null;
        internal static bool Ready => G?.Loaded == true;
        /// <summary>
        /// Clearing both makes the next Tick rebind and reload state from the save.
        /// </summary>
        internal static void ResetBinding()
        {
            boundGame = null;
            State = null;
        }
        /// <summary>
        /// Unity's null check makes a destroyed plugin count as missing.
        /// </summary>
        internal static bool Active => Plugin.Instance != null && !Plugin.Instance.Failed
            && Ready && State?.Started == true && !State.Departed;
        /// <summary>
        /// Requires a finished, non-sleeping outpost, so a site still under construction or a
        /// sleeping outpost does not count.
        /// </summary>
        internal static bool HasOutpost => Active && G.BuildingsService.Institutions.Values.Any(b =>
            b.ModelName == OutpostName && b.IsFinished() && !b.state.isSleeping);
        internal static Eremite.Model.Settings Models => Settings;
        internal static UnityEngine.Material Greyscale => Prefabs.UIGreyscaleMaterial;

        internal static void RegisterOutpost()
        {
            // Registration runs once; later calls return early because Outpost is already set.
            if (Outpost != null)
            {
                return;
            }
            InstitutionModel academy = Settings.Institutions.First(m => m.Name == "Academy");
            Outpost = UnityEngine.Object.Instantiate(academy);
            Outpost.workplaces = new WorkplaceModel[0];
            Outpost.recipes = new InstitutionRecipeModel[0];
            Outpost.activeEffects = new InstitutionEffectModel[0];
            Outpost.levels = new BuildingLevelModel[0];
            Outpost.initiallyEssential = false;
            Outpost.canBePicked = false;
            Outpost.maxAmount = 1;
            Outpost.canBeRuined = false;
            Outpost.replaces = null;
            // The copied caches are nulled so values built from the Academy's needs and goods do
            // not linger on the stripped model.
            AccessTools.Field(typeof(InstitutionModel), "needsCache").SetValue(Outpost, null);
            AccessTools.Field(typeof(InstitutionModel), "goodsCache").SetValue(Outpost, null);
            GameObject holder = new GameObject("Expanded Postgame Prefab");
            holder.transform.SetParent(Plugin.Instance.transform, false);
            holder.SetActive(false);
            Outpost.prefab = UnityEngine.Object.Instantiate(academy.prefab, holder.transform);
            Outpost.prefab.model = Outpost;
            // The recolor and cyan icon are used only when Install returns false.
            if (!OutpostModel.Install(Outpost))
            {
                OutpostArt.Recolor(Outpost.prefab.gameObject);
                Outpost.icon = OutpostArt.CyanIcon(academy.icon);
            }
            ATS_API.Buildings.BuildingManager.AddBuilding(Id, "CitadelOutpost", Outpost, ATS_API.Helpers.BuildingBehaviourTypes.InstitutionToBuild);
            var builder = new ATS_API.Buildings.InstitutionBuildingBuilder(Outpost);
            builder.SetDisplayName("Citadel Outpost", SystemLanguage.English);
            builder.SetDescription("A permanent link to the Smoldering City, available after victory. Coordinate forest-calming rites and expeditions, improve trade, and spend amber on blueprints and cornerstones to build a lasting settlement.", SystemLanguage.English);
            Outpost.requiredGoods = new[]
            {
                Required("Planks", 60),
                Required("Bricks", 30),
                Required("Fabric", 30)
            };
            StartupTiming.Run("Lumberjack Hut", LumberjackHut.Register);
            StartupTiming.Run("Experimental blueprints", ExperimentalBlueprints.Register);
            // These three registrations are wrapped so a failure is logged and the rest still
            // register. The unwrapped ones propagate their exception and stop the remaining steps.
            try { StartupTiming.Run("Geysers", GeyserBlueprints.Register); } catch (Exception e) { Plugin.Instance.Error(e); }
            try { StartupTiming.Run("Deep Mine", DeepMine.Register); } catch (Exception e) { Plugin.Instance.Error(e); }
            try { StartupTiming.Run("Renewable camps", SustainableCamps.Register); } catch (Exception e) { Plugin.Instance.Error(e); }
            StartupTiming.Run("Postgame orders", PostgameOrdersModels.Register);
            Plugin.Instance.Log("Registered Citadel Outpost.");
        }

        static GoodRef Required(string suffix, int amount)
        {
            return new GoodRef { good = Good(suffix), amount = amount };
        }

        internal static GoodModel Good(string suffix)
        {
            // Matches a name exactly or ending in "] " plus the suffix, ignoring case. A name such
            // as "[Cat] Planks" matches "Planks". Zero or several matches throw, so a missing or
            // ambiguous good fails registration loudly.
            GoodModel[] matches = Settings.Goods.Where(g => g.Name.Equals(suffix, StringComparison.OrdinalIgnoreCase)
                || g.Name.EndsWith("] " + suffix, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (matches.Length != 1)
            {
                throw new InvalidOperationException("Cannot uniquely identify good: " + suffix);
            }
            return matches[0];
        }

        internal static void Tick()
        {
            // With no loaded game, all binding is dropped so stale state cannot carry into the
            // next game.
            if (!Ready)
            {
                boundGame = null;
                State = null;
                WindowOpen = false;
                return;
            }
            if (boundGame != G.StateService.State)
            {
                // The save lookup supplies a new PostgameState when the settlement has none, and
                // writing it back stores that default.
                save = ATS_API.SaveLoading.ModdedSaveManager.GetSaveData(Id);
                State = save.CurrentSettlement.GetValueAsObject("postgame", new PostgameState());
                boundGame = G.StateService.State;
                GladeHistory.Bind();
                PostgameOrders.Bind();
                save.CurrentSettlement.SetValue("postgame", State);
                WindowOpen = false;
                // The HUD holds the old State, so it is destroyed and rebuilt against the new one.
                if (hud != null)
                {
                    UnityEngine.Object.Destroy(hud);
                }
                hud = null;
                refreshAt = 0;
            }
            // Starts only once, after the game is won and finished, and only outside ironman,
            // sealed biomes and tutorials. The target equals the reputation the settlement needed
            // to win.
            if (!State.Started && G.StateService.GameObjectives.hasWon && G.StateService.GameObjectives.finished && Eligible())
            {
                Progression.CaptureVictory();
                State.Started = true;
                State.ReputationTarget = G.ReputationService.GetReputationToWin();
                State.Reputation = 0;
                WindowOpen = false;
                Message = "Postgame launched. Build the Citadel Outpost to begin.";
                Plugin.Instance.Log("Postgame launched; reputation target " + State.ReputationTarget);
            }
            if (!Active)
            {
                // Before the postgame is active, the outpost is kept locked even if something
                // unlocked it.
                if (Outpost != null && G.GameContentService.IsUnlocked(Outpost))
                {
                    G.GameContentService.Lock(Outpost);
                }
                return;
            }
            float deltaTime = G.GameTimeService.DeltaTime;
            Progression.TickExpedition(deltaTime);
            PostgameOrders.Tick(deltaTime);
            // One settlement cycle is the sum of the three season durations, passed on for cycle
            // tracking.
            double settlementDuration = G.CalendarService.GetDuration(Season.Drizzle)
                + G.CalendarService.GetDuration(Season.Clearance) + G.CalendarService.GetDuration(Season.Storm);
            State.AdvanceCycleTime(deltaTime, settlementDuration);
            if (Time.unscaledTime < refreshAt)
            {
                return;
            }
            // Unscaled time keeps the 0.25-second refresh running at any game speed, including
            // pause.
            refreshAt = Time.unscaledTime + 0.25f;
            if (Outpost != null && !G.GameContentService.IsUnlocked(Outpost))
            {
                G.GameContentService.Unlock(Outpost);
            }
            OutpostActions.Refresh();
            // Retries every refresh until a ReputationBar exists, then attaches the HUD to its
            // positive fill slider.
            if (hud == null)
            {
                ReputationBar bar = UnityEngine.Object.FindObjectOfType<ReputationBar>();
                if (bar != null)
                {
                    hud = bar.gameObject.AddComponent<PostgameHud>();
                    hud.Bind((UnityEngine.UI.Slider)AccessTools.Field(typeof(ReputationBar), "positiveFill").GetValue(bar), State);
                }
            }
        }

        internal static bool Eligible()
        {
            return !Serviceable.IsIronman && !G.GameSealService.IsSealedBiome() && !Serviceable.TutorialService.IsAnyTutorial(Serviceable.Biome);
        }

        internal static void GainReputation(float amount)
        {
            // NaN, infinite, zero and negative gains are ignored.
            if (!Active || float.IsNaN(amount) || float.IsInfinity(amount) || amount <= 0)
            {
                return;
            }
            // Reputation is clamped at the target, and completion fires only when a gain crosses
            // it. For example, with a target of 20 and reputation of 19, a gain of 3 sets 20 and
            // requests completion. Later gains find wasComplete already true.
            bool wasComplete = State.Reputation >= State.ReputationTarget;
            State.Reputation = Math.Min(State.ReputationTarget, State.Reputation + amount);
            if (!wasComplete && State.Reputation >= State.ReputationTarget)
            {
                WindowOpen = false;
                Message = "Postgame reputation complete. Your city has earned its full additional rewards.";
                PostgameCompletion.Requested = true;
            }
        }

        internal static object Call(object instance, string method, params object[] args)
        {
            // Looks up methods on the runtime type, including private ones. A missing name throws
            // MissingMethodException, while exceptions inside the method arrive wrapped in
            // TargetInvocationException.
            System.Reflection.MethodInfo target = AccessTools.Method(instance.GetType(), method);
            if (target == null)
            {
                throw new MissingMethodException(instance.GetType().FullName, method);
            }
            return target.Invoke(instance, args);
        }
    }

    [HarmonyPatch(typeof(InstitutionPanel))]
    [HarmonyPatch("Show")]
    internal static class OpenOutpostPatch
    {
        /// <summary>
        /// The window is restored on every panel open, so a normal institution panel appears as
        /// usual after the outpost was shown.
        /// </summary>
        static void Prefix()
        {
            OutpostWindow.Instance?.Restore();
        }

        /// <summary>
        /// Harmony binds gathererHut by name to the original parameter, which is the institution
        /// being opened.
        /// </summary>
        static void Postfix(InstitutionPanel __instance, Institution gathererHut)
        {
            if (gathererHut.ModelName == GameIntegration.OutpostName && GameIntegration.Active)
            {
                OutpostWindow.Instance?.Show(__instance, gathererHut);
            }
        }
    }

    [HarmonyPatch(typeof(ReputationService), "AddReputationPoints")]
    internal static class PostgameReputationPatch
    {
        /// <summary>
        /// While active, every reputation gain goes to the postgame total and the game's own
        /// handler is skipped.
        /// </summary>
        static bool Prefix(float amount)
        {
            if (!GameIntegration.Active)
            {
                return true;
            }
            GameIntegration.GainReputation(amount);
            return false;
        }
    }

    [HarmonyPatch(typeof(ReputationService), "IsValidReputationGain")]
    internal static class ValidPostgameGainPatch
    {
        static void Postfix(float amount, ref bool __result)
        {
            if (GameIntegration.Active)
            {
                // While active, a gain counts as valid only if it is positive and the postgame
                // target has not been reached.
                __result = amount > 0 && GameIntegration.State.Reputation < GameIntegration.State.ReputationTarget;
            }
        }
    }
}
