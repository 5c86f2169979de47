// Stand-in for the game: HUD views, tooltips, plan overlays and the construction panel.
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite.View.HUD
{
    public partial class SimpleTooltipRemoteTrigger : MonoBehaviour
    {
        public Func<string> title;
        public Func<string> description;

        public void SetUp(Func<string> title, Func<string> description = null)
        {
            this.title = title;
            this.description = description;
        }
    }

    // Marks the deposits that the hut being planned would gather from.
    public partial class GathererHutPlanOverlay : MonoBehaviour
    {
        private GathererHut hut;
        public List<Eremite.MapObjects.ResourceDeposit> highlighted = new List<Eremite.MapObjects.ResourceDeposit>();

        public void Show(GathererHut hut)
        {
            this.hut = hut;
            highlighted.Clear();
            Highlight();
        }

        public void Highlight()
        {
            gameObject.SetActive(true);
            highlighted = hut.model.recipes.Select(r => hut.FindDeposit(r.GetProducedGood())).Where(d => d != null).ToList();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    // Marks the fields where the mine being planned finds free ore.
    public partial class MinePlanOverlay : MonoBehaviour
    {
        private Mine mine;
        public List<Field> highlighted = new List<Field>();

        public void Show(Mine mine, IEnumerable<Field> fields)
        {
            this.mine = mine;
            highlighted = fields.Where(IsCorrectFreeOre).ToList();
            gameObject.SetActive(true);
        }

        private bool IsCorrectFreeOre(Field field)
        {
            return Serviceable.OreService.HasOre(field.position) && Serviceable.MapService.IsFieldEmpty(field.position);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    public partial class UIHighlight : MonoBehaviour
    {
        private Image image;
    }

    public partial class GoodsSetSlot : MonoBehaviour
    {
        private Image lockedFrame;
        private Image activeFrame;
    }

    // A menu of goods to pick one from; the pick goes to the caller's callback.
    public partial class GoodsMenu : MonoBehaviour
    {
        public RectTransform anchor;
        public GoodRef[] goods;
        public HashSet<string> blocked;
        private Action<GoodRef> onPicked;

        public void Show(RectTransform anchor, GoodRef[] goods, HashSet<string> blocked, Action<GoodRef> onPicked)
        {
            this.anchor = anchor;
            this.goods = goods;
            this.blocked = blocked;
            this.onPicked = onPicked;
            gameObject.SetActive(true);
        }

        public void Pick(GoodRef good)
        {
            gameObject.SetActive(false);
            onPicked(good);
        }
    }
}

namespace Eremite.View.HUD.Construction
{
    public partial class BuildingsPanel : MonoBehaviour
    {
        private Eremite.Controller.RoadPlanner roadPlanner;
        public IBuildingRequest request;

        public void StartPlacing(BuildingModel model)
        {
            request = CreateRequest(model);
        }

        private IBuildingRequest CreateRequest(BuildingModel model)
        {
            return new GroupRequest(model, roadPlanner, PlacingFinished);
        }

        private void PlacingFinished()
        {
            request = null;
        }
    }
}

namespace Eremite.View.HUD.Hostility
{
    public partial class HostilitySourceSlot : MonoBehaviour
    {
        private TMP_Text label;
        private TMP_Text counter;
        private Color positiveColor;
        private Color negativeColor;

        public void SetUp(string source, int points)
        {
            label.text = source;
            counter.text = points.ToString("+0;-0;0");
            counter.color = points < 0 ? positiveColor : negativeColor;
            gameObject.SetActive(true);
        }
    }

    // Lists the hostility sources, one slot per source, and fits its height to the rows.
    public partial class HostilityTooltip : MonoBehaviour
    {
        private List<HostilitySourceSlot> slots = new List<HostilitySourceSlot>();
        public float headerHeight;
        public float rowHeight;

        public void Show()
        {
            SetUpSlots();
            gameObject.SetActive(true);
        }

        private void SetUpSlots()
        {
            var sources = Serviceable.StateService.Hostility.sources.ToList();
            for (int i = 0; i < slots.Count; i++)
            {
                if (i < sources.Count) slots[i].SetUp(sources[i].Key, sources[i].Value.points);
                else slots[i].gameObject.SetActive(false);
            }
            SetUpHeight(Math.Min(sources.Count, slots.Count));
        }

        private void SetUpHeight(int rows)
        {
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, headerHeight + rows * rowHeight);
        }
    }
}

namespace Eremite.View.HUD.SeasonConditions
{
    public partial class SeasonSimpleEffectSlot : MonoBehaviour
    {
        private SimpleSeasonalEffectModel model;

        public void SetUp(SimpleSeasonalEffectModel model)
        {
            this.model = model;
            gameObject.SetActive(true);
        }
    }

    // One slot per seasonal effect of the settlement.
    public partial class SeasonEffectsHUD : MonoBehaviour
    {
        private List<SeasonSimpleEffectSlot> slots = new List<SeasonSimpleEffectSlot>();

        private void SetUpSlots()
        {
            var effects = Serviceable.StateService.SeasonalEffects.effects.Keys.ToList();
            for (int i = 0; i < slots.Count; i++)
            {
                if (i < effects.Count) slots[i].SetUp(Serviceable.Settings.simpleSeasonalEffects.First(m => m.Name == effects[i]));
                else slots[i].gameObject.SetActive(false);
            }
        }
    }
}
