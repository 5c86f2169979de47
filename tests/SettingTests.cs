/*
 * Checks that Plugin.Setting returns config values as the requested type, and that Expedition
 * values scale with the forest multipliers written into the shared plugin config.
 */
using BepInEx.Configuration;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// Writes straight into the live plugin config, so the change holds for every later read
        /// until it is reset.
        /// </summary>
        private static void Multiplier(string key, float value) => Plugin.Instance.Config[new ConfigDefinition("Multipliers", key)].BoxedValue = value;

        [Fact]
        public void FixedSettingsComeBackAsTheTypeTheyAreAskedFor()
        {
            Host.Load();
            Assert.Equal(5, Plugin.Setting<int>("Rewards", "Seal fragments"));
            Assert.Equal(2, Plugin.Setting<int>("Rewards", "Reserve embarkation points"));
            Assert.Equal(50f, Plugin.Setting<float>("Rewards", "Additional Citadel rewards percentage"));
            Assert.True(Plugin.Setting<bool>("Rewards", "Enable extra rewards"));
            try
            {
                // Read before any multiplier change: 20 is the base with both multipliers at 1,
                // and once the cost multiplier is 3 the same key returns 20 × 3 = 60.
                Assert.Equal(20, Plugin.Setting<int>("Expedition", "Purging fire cost"));
                Multiplier("Forest expedition cost", 3f);
                Multiplier("Forest expedition time", 2f);
                Assert.Equal(60, Plugin.Setting<int>("Expedition", "Purging fire cost"));
                Assert.Equal(150, Plugin.Setting<int>("Expedition", "Provision packs"));
                Assert.Equal(600f, Plugin.Setting<float>("Expedition", "Duration in seconds"));
            }
            finally { Multiplier("Forest expedition cost", 1f); Multiplier("Forest expedition time", 1f); }
        }
    }
}
