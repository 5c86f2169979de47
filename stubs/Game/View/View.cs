// Stand-in for the game: its views and UI (common parts, popups, tabs, codex, sounds, deposits).
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Services;
using TMPro;
using UnityEngine;

namespace Eremite.View
{
    // Keeps its object active only while no owner holds a lock on it.
    public partial class ActivationLock : MonoBehaviour
    {
        private readonly List<object> lockers = new List<object>();

        public void SwitchLock(object owner, bool isLocked)
        {
            lockers.Remove(owner);
            if (isLocked) lockers.Add(owner);
            gameObject.SetActive(lockers.Count == 0);
        }
    }

    public partial class DecisionPopup : Eremite.View.Popups.Popup { }

    // A map tile as the plan overlays see it.
    public partial class Field
    {
        public Vector2Int position;
    }

    // Places the active items in rows of a fixed number of cells.
    public partial class GridLayout : MonoBehaviour
    {
        public int columns = 1;
        public Vector2 cellSize;

        public void Rebuild(IEnumerable<Component> items)
        {
            int index = 0;
            foreach (Component item in items.Where(i => i.gameObject.activeSelf))
            {
                ((RectTransform)item.transform).anchoredPosition = new Vector2(index % columns * cellSize.x, -(index / columns) * cellSize.y);
                index++;
            }
        }
    }

    public partial class LocalizationText : MonoBehaviour
    {
        public string key;
    }
}

namespace Eremite.View.Popups
{
    public partial class Popup : MonoBehaviour
    {
        public void Show()
        {
            AnimateShow(false);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        private void AnimateShow(bool instant)
        {
            gameObject.SetActive(true);
        }
    }

    public partial class GameMenuPopup : Popup
    {
        public void MoveOn()
        {
            Serviceable.MetaStateService.Gameplay.hasActiveGame = false;
            Hide();
            Serviceable.Controller.LoadWorldMap().Forget();
        }
    }
}

namespace Eremite.View.UI
{
    public partial class ToggleButton : MonoBehaviour { }

    // A tab unlocks its targets while selected.
    public partial class AnimatedTab : MonoBehaviour
    {
        private ActivationLock[] toEnable = new ActivationLock[0];

        public void SetSelected(bool selected)
        {
            foreach (ActivationLock target in toEnable) target.SwitchLock(this, !selected);
        }
    }

    public partial class AnimatedTabsPanel : MonoBehaviour
    {
        private AnimatedTab current;

        public void Select(AnimatedTab tab)
        {
            foreach (AnimatedTab other in GetComponentsInChildren<AnimatedTab>(true)) other.SetSelected(other == tab);
            current = tab;
        }
    }
}

namespace Eremite.View.UI.Wiki
{
    public partial class BuildingPreview : MonoBehaviour
    {
        private TMP_Text descText;
        private TMP_Text specializationText;
        protected BuildingModel model;

        public void Show(BuildingModel model)
        {
            this.model = model;
            descText.text = model.Description;
        }

        public void UpdateLayouts()
        {
            Canvas.ForceUpdateCanvases();
        }
    }

    public partial class SimplePreview : BuildingPreview { }

    public partial class WikiBuildingsPanel : MonoBehaviour
    {
        private SimplePreview simplePreview;
        private Component currentPreview;

        public void ShowPreviewFor(BuildingModel model)
        {
            if (currentPreview != null) currentPreview.gameObject.SetActive(false);
            simplePreview.Show(model);
            simplePreview.gameObject.SetActive(true);
            currentPreview = simplePreview;
        }
    }
}

namespace Eremite.Sound
{
    public partial class ButtonSound : MonoBehaviour
    {
        private void PlayClickSound()
        {
            SoundsManager.PlayButtonSound();
        }
    }
}

namespace Eremite.MapObjects.UI
{
    // The gatherer huts that collect each deposit: those with a recipe for its good.
    public static partial class GatherersSources
    {
        public static Dictionary<ResourceDepositModel, List<GathererHutModel>> Build()
        {
            GathererHutModel[] huts = Serviceable.Settings.Buildings.OfType<GathererHutModel>().ToArray();
            return Serviceable.Settings.ResourcesDeposits.ToDictionary(d => d,
                d => huts.Where(h => h.recipes.Any(r => r.GetProducedGood() == d.GoodName)).ToList());
        }
    }

    public partial class DepositPanel : MonoBehaviour
    {
        private ResourceDepositModel model;
        private List<GathererHutModel> huts = new List<GathererHutModel>();

        public void Show(ResourceDepositModel model)
        {
            this.model = model;
            SetUpHuts();
            gameObject.SetActive(true);
        }

        public void SetUpHuts()
        {
            huts = GatherersSources.Build()[model];
        }
    }
}

namespace Eremite.MapObjects.Tooltips
{
    public partial class ResourceDepositTooltip : MonoBehaviour
    {
        private TMP_Text sourcesText;

        public void Show(ResourceDepositModel model)
        {
            sourcesText.text = CreateSourcesText(model);
            gameObject.SetActive(true);
        }

        public string CreateSourcesText(ResourceDepositModel model)
        {
            return string.Join(", ", Eremite.MapObjects.UI.GatherersSources.Build()[model].Select(h => h.displayName.Text));
        }
    }
}
