// Stand-in for the game, host side: the map generation of a settlement's start (glades with their events, forest mysteries, trading towns, hostility sources).
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        public const int GladeSize = 4;

        // What the map gives a new settlement, drawn from the content by the seed: two or three dangerous and two or three
        // forbidden glades along the map's far edge, each with its glade event in the middle; two negative mysteries and a
        // positive one; two or three trading towns; the hostility sources.
        private static void GenerateMap(GameServices services, int seed)
        {
            var random = new System.Random(seed);
            var state = services.StateService;
            var dangers = Enumerable.Repeat(DangerLevel.Dangerous, 2 + random.Next(2)).Concat(Enumerable.Repeat(DangerLevel.Forbidden, 2 + random.Next(2)))
                .OrderBy(_ => random.Next()).ToArray();
            for (int i = 0; i < dangers.Length; i++)
            {
                var origin = new Vector2Int(2 + i * (GladeSize + 2), MapSize - GladeSize);
                var glade = new GladeState { model = dangers[i] + " Glade", dangerLevel = dangers[i] };
                for (int x = 0; x < GladeSize; x++)
                    for (int y = 0; y < GladeSize; y++)
                        glade.fields.Add(origin + new Vector2Int(x, y));
                var relic = Settings.Relics.First(r => r.isGladeEvent && r.dangerLevel == dangers[i]);
                var building = new BuildingCreator().CreateBuilding(relic, 0);
                building.SetPosition((origin + Vector2Int.one).ToWorld());
                building.ManualPlacingFinished();
                building.FinishConstruction();
                glade.relics.Add(new GladeRelicState { name = relic.Name, field = building.Field });
                state.World.glades.Add(glade);
            }

            var mysteries = Settings.simpleSeasonalEffects.Where(e => !e.IsPositive).OrderBy(_ => random.Next()).Take(2)
                .Concat(Settings.simpleSeasonalEffects.Where(e => e.IsPositive).OrderBy(_ => random.Next()).Take(1));
            foreach (var mystery in mysteries)
            {
                state.SeasonalEffects.effects[mystery.Name] = new SeasonalEffectState { model = mystery.Name, isPositive = mystery.IsPositive };
                state.Conditions.seasonalEffects.Add(new SeasonalEffect(mystery.Name, SeasonalEffectType.Simple));
            }

            var standing = Settings.tradeRoutesConfig.standingLevels;
            for (int i = 2 + random.Next(2); i > 0; i--)
            {
                int level = random.Next(standing.Length - 1);
                state.Trade.tradeTowns.Add(new TradeTownState { standingLevel = level, valueForLevelUp = standing[level].valueToAdvance });
            }

            foreach (var source in new[] { HostilityService.GladesSource, HostilityService.HearthsSource }) state.Hostility.sources[source] = new HostilitySourceState();
            services.HostilityService.SetUpEffects();
        }

        // The player reveals the glade that holds the field (a road or a villager reaching it): the game's own reveal.
        public static GladeState RevealGlade(Vector2Int field)
        {
            var glade = Services.StateService.World.glades.First(g => !g.wasDiscovered && g.fields.Contains(field));
            Services.GladesService.RevealGlade(glade);
            return glade;
        }
    }
}
