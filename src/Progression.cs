/*
 * Holds the postgame rules for one settlement, using the shared state from GameIntegration.
 * CaptureVictory first snapshots the won game's experience and currency rewards, and later payouts
 * scale those snapshots by reputation progress through Rules and the plugin settings. Expeditions
 * consume supplies, count down through TickExpedition, and then swap one negative seasonal mystery
 * for an eligible positive one, optionally repeating. Leave grants the payout once per settlement,
 * saves every store and loads the world map, undoing its flags if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Eremite;
using Eremite.Model;
using Eremite.Model.Configs;
using Eremite.Model.Meta;
using Eremite.Model.State;
using Eremite.Services;
using ATS_API.SaveLoading;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class Progression : Serviceable
    {
        /// <summary>
        /// One shared generator picks both which negative effect is removed and which positive one
        /// replaces it.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// Blocks a second Leave while the first is still awaiting saves or scene loading; Busy
        /// exposes the same flag.
        /// </summary>
        private static bool leaving;

        private static IGameServices G => GameIntegration.G;
        private static PostgameState State => GameIntegration.State;
        internal static bool Busy => leaving;

        internal static void CaptureVictory()
        {
            // VictoryCaptured makes repeated GameWon calls harmless, so base rewards are added
            // only once.
            if (State == null || State.VictoryCaptured) return;
            State.VictoryCaptured = true;
            State.BaseXp = new Eremite.View.HUD.Result.GameExpCalculator().CalculateFullExp();
            // Rewards with the same currency name are summed, e.g. entries of 3 and 2 for one
            // currency store 5.
            foreach (MetaCurrency currency in G.StateService.Conditions.rewards)
                State.BaseCurrencies[currency.name] = (State.BaseCurrencies.TryGetValue(currency.name, out int value) ? value : 0) + currency.amount;
        }

        internal static double FractionalExtraYears => Rules.FractionalCycleYears(
            State.ElapsedYears,
            Plugin.Setting<float>("Cycle", "Postgame time percentage"),
            Plugin.Setting<float>("Cycle", "Maximum added years"));
        /// <summary>
        /// Checks run in order: reaching the reputation target stops time, then a zero rate, then
        /// the cap on added years, and otherwise the fractional part of the accrued years is shown,
        /// e.g. 2.35 gives "Next year: 0.35 / 1.00".
        /// </summary>
        internal static string CycleProgress => State.Reputation >= State.ReputationTarget
            ? "Cycle time stopped - postgame complete"
            : Plugin.Setting<float>("Cycle", "Postgame time percentage") <= 0f ? "Cycle time disabled"
            : FractionalExtraYears >= Plugin.Setting<float>("Cycle", "Maximum added years") ? "Cycle-time cap reached"
            : "Next year: " + (FractionalExtraYears - Math.Floor(FractionalExtraYears)).ToString("0.00") + " / 1.00";
        /// <summary>
        /// With the setting at 25 this reads "Rate: 25% - 1 postgame year adds 0.25 years".
        /// </summary>
        internal static string CycleRate => "Rate: " + Plugin.Setting<float>("Cycle", "Postgame time percentage").ToString("0")
            + "% - 1 postgame year adds " + (Plugin.Setting<float>("Cycle", "Postgame time percentage") / 100f).ToString("0.##") + " years";
        internal static double ExtraYears => Rules.ExtraCycleYears(State.ElapsedYears, Plugin.Setting<float>("Cycle", "Postgame time percentage"), Plugin.Setting<float>("Cycle", "Maximum added years"));
        /// <summary>
        /// Rewards are off for games the conditions service marks as not regular, and
        /// ResourcePercent and every Reward call depend on this flag.
        /// </summary>
        internal static bool RewardsEnabled => !G.ConditionsService.IsNotRegularGame() && Plugin.Setting<bool>("Rewards", "Enable extra rewards");
        internal static double ResourcePercent => RewardsEnabled ? Rules.Completion(State.Reputation, State.ReputationTarget) * Plugin.Setting<float>("Rewards", "Additional Citadel rewards percentage") : 0;
        internal static int Reward(int full) => Rules.ScaledReward(full, State.Reputation, State.ReputationTarget, RewardsEnabled);
        internal static int Fragments => Reward(Plugin.Setting<int>("Rewards", "Seal fragments"));
        internal static int Embarkation => Reward(Plugin.Setting<int>("Rewards", "Reserve embarkation points"));
        /// <summary>
        /// Example: BaseXp 400 at 25 percent gives floor(100) = 100, which Reward then scales by
        /// reputation progress.
        /// </summary>
        internal static int ExtraXp => Reward((int)Math.Floor(State.BaseXp * Plugin.Setting<float>("Rewards", "Additional Citadel rewards percentage") / 100f));
        /// <summary>
        /// An expedition needs at least one current negative effect to remove and at least one
        /// eligible positive effect to add.
        /// </summary>
        internal static bool ExpeditionAvailable => Negatives().Any() && Positives().Any();
        /// <summary>
        /// Built fresh from the settings on each read, so cost changes apply at once.
        /// </summary>
        internal static Good[] ExpeditionCost => new[] {
            new Good(GameIntegration.Good("Pack of Provisions").Name, Plugin.Setting<int>("Expedition", "Provision packs")),
            new Good(GameIntegration.Good("Coats").Name, Plugin.Setting<int>("Expedition", "Coats cost")),
            new Good(GameIntegration.Good("Boots").Name, Plugin.Setting<int>("Expedition", "Boots cost")),
            new Good(GameIntegration.Good("Blight Fuel").Name, Plugin.Setting<int>("Expedition", "Purging fire cost")) };
        internal static bool ExpeditionSupplies => ExpeditionCost.All(g => G.StorageService.GetAmount(g.name) >= g.amount);
        internal static bool ForestPacified => !Negatives().Any();

        internal static void SendExpedition() => SendExpedition(false);

        internal static void SendExpedition(bool prestige)
        {
            // Checks run in order: an outpost and a free expedition slot, then availability of the
            // requested kind, and only then supplies.
            if (!GameIntegration.HasOutpost || !State.CanSendExpedition) return;
            if (prestige ? !PrestigeExpeditions.Available : !ExpeditionAvailable) return;
            if (prestige) PrestigeExpeditions.ValidateNext();
            Good[] cost = ExpeditionCost;
            // All goods are checked before any are removed, so a shortfall leaves storage
            // untouched.
            if (cost.Any(g => G.StorageService.GetAmount(g.name) < g.amount))
            {
                GameIntegration.Message = "Not enough expedition supplies.";
                return;
            }
            foreach (Good supply in cost) G.StorageService.Remove(supply, StorageOperationType.Consumption);
            float seconds = Plugin.Setting<float>("Expedition", "Duration in seconds");
            if (prestige) State.StartPrestigeExpedition(seconds, PrestigeExpeditions.Level);
            else State.StartExpedition(seconds);
            SoundsManager.PlaySoundEffect(Sounds.RelicStartWithWorkingEffects);
            GameIntegration.Message = "";
        }

        /// <summary>
        /// Tries the kind that just ran first, then the other. A kind whose auto-repeat is on but
        /// cannot run, whether unavailable, short of supplies or without an outpost, has its
        /// auto-repeat turned off. The loop stops once an expedition is running, so at most one
        /// starts.
        /// </summary>
        internal static void RepeatExpedition()
        {
            bool prestigeFirst = State.PrestigeExpedition;
            foreach (bool prestige in new[] { prestigeFirst, !prestigeFirst })
            {
                bool enabled = prestige ? State.AutoRepeatPrestigeExpeditions : State.AutoRepeatExpeditions;
                if (!enabled) continue;
                bool available = prestige ? PrestigeExpeditions.Available : ExpeditionAvailable;
                if (!available || !ExpeditionSupplies || !GameIntegration.HasOutpost)
                {
                    if (prestige) State.AutoRepeatPrestigeExpeditions = false;
                    else State.AutoRepeatExpeditions = false;
                    continue;
                }
                if (State.CanSendExpedition) SendExpedition(prestige);
                if (State.ExpeditionRunning) return;
            }
        }

        /// <summary>
        /// Negative effects are the current seasonal effect states whose isPositive is false.
        /// </summary>
        private static SeasonalEffectState[] Negatives() => G.StateService.SeasonalEffects.effects.Values.Where(e => !e.isPositive).ToArray();

        /// <summary>
        /// Eligible positives are configured simple effects that are positive, allowed in custom
        /// mode, accessible, unlocked and not already present under the same name.
        /// </summary>
        private static SimpleSeasonalEffectModel[] Positives() => Settings.simpleSeasonalEffects.Where(e => e.IsPositive && e.isInCustomMode
            && e.effect.HasAccessTo() && e.effect.IsUnlocked() && !G.StateService.SeasonalEffects.effects.ContainsKey(e.Name)).ToArray();

        internal static void TickExpedition(float delta)
        {
            // Negative deltas are clamped to zero. The rest runs only when AdvanceExpedition
            // returns true.
            if (!State.ExpeditionRunning || !State.AdvanceExpedition(Math.Max(0, delta))) return;
            if (State.PrestigeExpedition)
            {
                PrestigeExpeditions.Complete();
                PlayExpeditionFinished();
                RepeatExpedition();
                return;
            }
            SeasonalEffectState[] negatives = Negatives();
            SimpleSeasonalEffectModel[] positives = Positives();
            // If nothing is eligible when the expedition returns, auto-repeat is turned off and no
            // swap or commit happens.
            if (negatives.Length == 0 || positives.Length == 0)
            {
                State.AutoRepeatExpeditions = false;
                GameIntegration.Message = "Expedition awaiting an eligible mystery replacement.";
                return;
            }
            // Prefers negatives that Rules does not class as the default storm mystery, and uses
            // all negatives only when those are the only ones left.
            SeasonalEffectState[] usable = negatives.Where(e => !Rules.IsDefaultStormMystery(e.model)).ToArray();
            if (usable.Length == 0) usable = negatives;
            SeasonalEffectState old = usable[random.Next(usable.Length)];
            SimpleSeasonalEffectModel positive = positives[random.Next(positives.Length)];
            // The old effect is deactivated before it is removed from both the state map and the
            // conditions list. The replacement is then added to both, hostility effects are
            // recached and recalculated at the current level, and every season-effects HUD
            // rebuilds its slots so the display matches.
            if (old.isActive) GameIntegration.Call(G.SeasonEffectsService, "Deactivate", old);
            G.StateService.SeasonalEffects.effects.Remove(old.model);
            G.StateService.Conditions.seasonalEffects.RemoveAll(e => e.name == old.model);
            SeasonalEffectState replacement = (SeasonalEffectState)GameIntegration.Call(G.SeasonEffectsService, "CreateEffectStateFromSimple", positive.Name);
            G.StateService.SeasonalEffects.effects.Add(positive.Name, replacement);
            G.StateService.Conditions.seasonalEffects.Add(new SeasonalEffect(positive.Name, replacement.type));
            GameIntegration.Call(G.HostilityService, "CacheAllEffects");
            GameIntegration.Call(G.HostilityService, "RecalculateEffectsFor", G.HostilityService.Level.Value);
            foreach (Eremite.View.HUD.SeasonConditions.SeasonEffectsHUD hud in UnityEngine.Object.FindObjectsOfType<Eremite.View.HUD.SeasonConditions.SeasonEffectsHUD>())
                GameIntegration.Call(hud, "SetUpSlots");
            // Records the removed and added effect names in the postgame state once the swap has
            // finished.
            State.CommitExpedition(old.model, positive.Name);
            PlayExpeditionFinished();
            MysteryReplacementCue.Show(positive.Name);
            GameIntegration.Message = "Expedition returned: " + positive.DisplayName + ".";
            RepeatExpedition();
        }

        /// <summary>
        /// Plays the first glade-event relic sound it finds and then returns; if none resolves,
        /// nothing plays.
        /// </summary>
        private static void PlayExpeditionFinished()
        {
            var progressSounds = Settings.Relics
                .Where(r => r.isGladeEvent && r.resolvedSound != null)
                .Select(r => r.resolvedSound);
            foreach (Eremite.Model.Sound.SoundRef sound in progressSounds)
            {
                SoundsManager.PlaySoundEffect(sound.GetNext());
                return;
            }
        }

        /// <summary>
        /// The payout is applied before saving so it lands in the saved files. hasActiveGame is
        /// cleared before the meta save so that save holds no active game. The game, meta, world
        /// and modded saves are written in order before the world map loads.
        /// </summary>
        internal static async UniTask Leave()
        {
            if (leaving || !GameIntegration.Active) return;
            leaving = true;
            try
            {
                ApplyPayout();
                MetaStateService.Gameplay.hasActiveGame = false;
                await G.StateService.SaveState();
                MetaStateService.SaveState();
                WorldStateService.SaveState();
                ModdedSaveManager.SaveModdedData(GameIntegration.Id);
                GameIntegration.WindowOpen = false;
                await Controller.LoadWorldMap();
            }
            catch (Exception error)
            {
                // Restores the flags so the player can retry. The payout marker written into
                // modded data stays, so on retry ApplyPayout finds it and only sets Departed again
                // without granting anything.
                State.Departed = false;
                MetaStateService.Gameplay.hasActiveGame = true;
                Plugin.Instance.Error(error);
                GameIntegration.WindowOpen = true;
                GameIntegration.Message = "Departure failed. Retry moving on; already-applied rewards will not be granted again in this session.";
            }
            finally { leaving = false; }
        }

        /// <summary>
        /// The marker key combines the engine start time and the map seed to identify this
        /// settlement. It is set even for non-regular games, which get no rewards, so a second call
        /// in the same cycle grants nothing.
        /// </summary>
        private static void ApplyPayout()
        {
            if (State.Departed) return;
            ModSaveData data = ModdedSaveManager.GetSaveData(GameIntegration.Id);
            string key = "payout:" + G.StateService.Engine.startTime + ":" + G.StateService.Conditions.seed;
            if (data.CurrentCycle.GetValueAsObject<bool>(key)) { State.Departed = true; return; }
            if (!G.ConditionsService.IsNotRegularGame())
            {
                // The cast truncates the added years, e.g. 2.7 adds 2, and the stored fractional
                // years are then reset to zero.
                WorldStateService.Cycle.year += (int)ExtraYears;
                data.CurrentCycle.SetValue("fractionalYears", 0d);
                WorldStateService.Cycle.sealFragments += Fragments;
                WorldStateService.Cycle.totalSealFragments += Fragments;
                WorldStateService.CycleEffects.bonusPreparationPoints += Embarkation;
                foreach (var currency in State.BaseCurrencies)
                {
                    // Each base currency is scaled like experience, e.g. 20 at 25 percent gives 5
                    // before Reward scaling. Amounts of zero or less are skipped.
                    int amount = Reward((int)Math.Floor(currency.Value * Plugin.Setting<float>("Rewards", "Additional Citadel rewards percentage") / 100f));
                    if (amount > 0) MetaEconomyService.Add(new MetaCurrency(currency.Key, amount));
                }
                AddExperience(ExtraXp);
            }
            data.CurrentCycle.SetValue(key, true);
            State.Departed = true;
        }

        /// <summary>
        /// Fills the current level up to its target, levels up, and carries the rest into the next
        /// level. On each level-up, the rewards of the level just completed are consumed and the
        /// next target comes from the config. Any leftover at the last level is dropped. Example:
        /// 80/100 plus 50 adds 20, levels up, then adds up to 30 toward the new ceiling.
        /// </summary>
        private static void AddExperience(int amount)
        {
            LevelState level = MetaStateService.Level;
            MetaConfig config = IronmanService.MetaConfig;
            while (amount > 0 && !MetaEconomyService.IsLastLevel(level))
            {
                int step = Math.Min(amount, level.targetExp - level.exp);
                level.exp += step;
                amount -= step;
                MetaStateService.Economy.currentCycleExp += step;
                if (level.exp == level.targetExp)
                {
                    LevelModel reached = config.levels[level.level];
                    level.level += 1;
                    level.exp = 0;
                    level.targetExp = config.levels[level.level].expCeiling;
                    foreach (MetaRewardModel reward in reached.rewards) reward.Consume();
                }
            }
        }
    }
}
