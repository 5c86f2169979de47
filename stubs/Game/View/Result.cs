// Stand-in for the game: the settlement result screen and its Citadel progression panel.
using System.Collections.Generic;
using Eremite.Model;
using Eremite.Model.Meta;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite.View.HUD.Result
{
    public partial class GameResultPopup : Popup
    {
        private GameProgressionPanel progressionPanel;
        private Button menuButton;
        private Button continueButton;
        private RectTransform rewardsRect;
        private RectTransform content;
        private TMP_Text headerText;
        private TMP_Text descText;
        private DecisionPopup decisionPopup;
        private bool hasWon;

        public void Show(bool hasWon)
        {
            this.hasWon = hasWon;
            SetUpDynamicTexts(hasWon);
            Show();
            progressionPanel.SetUp();
            progressionPanel.ShowProgress();
            PlayResultSound();
        }

        private void SetUpDynamicTexts(bool hasWon)
        {
            headerText.text = hasWon ? "VICTORY" : "DEFEAT";
            continueButton.gameObject.SetActive(hasWon);
        }

        private void PlayResultSound()
        {
            SoundsManager.PlaySoundEffect(hasWon ? Sounds.GameWon : Sounds.GameLost);
        }
    }

    // Shows what the settlement earned: currencies, goals and the Citadel levels gained since cached.
    public partial class GameProgressionPanel : MonoBehaviour
    {
        private List<GoalProgressionSlot> goalsSlots = new List<GoalProgressionSlot>();
        private Dictionary<string, int> gainedCurrency = new Dictionary<string, int>();
        private List<string> completedGoals = new List<string>();
        private LevelState cachedState = new LevelState();

        private LevelState SavedState => Serviceable.MetaStateService.Level;

        public void CacheState()
        {
            cachedState = new LevelState { level = SavedState.level, exp = SavedState.exp, targetExp = SavedState.targetExp };
        }

        // Gathers what the settlement earned before it is shown.
        public void SetUp()
        {
            gainedCurrency.Clear();
            completedGoals.Clear();
            completedGoals.AddRange(Serviceable.StateService.GameObjectives.completedGoals);
            foreach (MetaCurrency currency in Serviceable.StateService.Conditions.rewards)
                gainedCurrency[currency.name] = (gainedCurrency.TryGetValue(currency.name, out int amount) ? amount : 0) + currency.amount;
        }

        public void ShowProgress()
        {
            for (int i = 0; i < goalsSlots.Count; i++)
            {
                if (i < completedGoals.Count)
                {
                    GoalModel goal = Serviceable.Settings.GetGoal(completedGoals[i]);
                    goalsSlots[i].Show(goal.icon, goal.displayName.Text);
                }
                else goalsSlots[i].gameObject.SetActive(false);
            }
        }

        private int CalculateGainedSealFragments()
        {
            return Serviceable.GameServices.ConditionsService.IsNotRegularGame() ? 0 : Serviceable.BiomeService.Difficulty.sealFramentsForWin;
        }

        private LevelModel GetLevelModel(int level)
        {
            return Serviceable.IronmanService.MetaConfig.levels[level];
        }
    }

    public partial class ProgressionSlot : MonoBehaviour
    {
        private Image icon;
        private TMP_Text amountText;
        private Component unlockParticle;

        public void Show(Sprite sprite, string text)
        {
            icon.sprite = sprite;
            amountText.text = text;
            gameObject.SetActive(true);
        }
    }

    public partial class GoalProgressionSlot : ProgressionSlot { }

    // The Citadel experience a settlement earns.
    public partial class GameExpCalculator
    {
        public int CalculateFullExp()
        {
            var config = Serviceable.IronmanService.MetaConfig;
            int exp = (int)(Serviceable.ReputationService.Reputation * config.expPerReputationPoint);
            return Serviceable.StateService.GameObjectives.hasWon ? exp + config.expForVictory : exp;
        }
    }
}
