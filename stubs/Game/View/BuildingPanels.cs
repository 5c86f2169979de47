// Stand-in for the game: building panels and their slots.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.View.HUD;
using Eremite.View.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite.Buildings.UI
{
    // Base of the side panels that show a selected building.
    public partial class PreviewPanel : MonoBehaviour
    {
        private GameObject content;

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public void UpdateLayouts()
        {
            Canvas.ForceUpdateCanvases();
        }

        private void Update()
        {
            OnUpdate();
        }

        protected virtual void OnUpdate() { }
    }

    public partial class InstitutionPanel : PreviewPanel
    {
        public static Institution currentBuilding;
        private RectTransform storagePanel;
        private AnimatedTabsPanel tabsPanel;

        public void Show(Institution gathererHut)
        {
            currentBuilding = gathererHut;
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            currentBuilding = null;
            base.Hide();
        }
    }

    public partial class CampPanel : PreviewPanel
    {
        private Camp camp;
        private ToggleButton noneButton;
        private List<CampRecipeSlot> recipeSlots = new List<CampRecipeSlot>();

        public void Show(Camp camp)
        {
            this.camp = camp;
            for (int i = 0; i < recipeSlots.Count; i++)
            {
                if (i < camp.state.recipes.Count) recipeSlots[i].SetUp(camp, camp.state.recipes[i]);
                else recipeSlots[i].gameObject.SetActive(false);
            }
            gameObject.SetActive(true);
        }

        // Closes once the shown camp is gone.
        protected override void OnUpdate()
        {
            if (camp == null) Hide();
        }
    }

    public partial class GathererHutPanel : PreviewPanel
    {
        private GathererHut hut;
        private List<GathererHutRecipeSlot> recipeSlots = new List<GathererHutRecipeSlot>();
        private TMP_Text storageText;

        public void Show(GathererHut gathererHut)
        {
            hut = gathererHut;
            SetUpRecipes();
            SetUpStorage();
            gameObject.SetActive(true);
        }

        // The goods the hut keeps, each with the amount it holds.
        private void SetUpStorage()
        {
            storageText.text = string.Join(", ", hut.GetPossibleProducts().Select(g => g + " " + hut.ProductionStorage.goods.GetValueOrDefault(g)));
        }

        private void SetUpRecipes()
        {
            for (int i = 0; i < recipeSlots.Count; i++)
            {
                if (i < hut.state.recipes.Count) recipeSlots[i].SetUp(hut, hut.state.recipes[i]);
                else recipeSlots[i].gameObject.SetActive(false);
            }
        }

        protected override void OnUpdate()
        {
            if (hut == null) Hide();
        }
    }

    public partial class MinePanel : PreviewPanel
    {
        private Mine mine;
        private List<MineRecipeSlot> recipeSlots = new List<MineRecipeSlot>();

        public void Show(Mine mine)
        {
            this.mine = mine;
            for (int i = 0; i < recipeSlots.Count; i++)
            {
                if (i < mine.state.recipes.Count) recipeSlots[i].SetUp(mine, mine.state.recipes[i]);
                else recipeSlots[i].gameObject.SetActive(false);
            }
            gameObject.SetActive(true);
        }
    }

    public partial class BaseRecipeSlot : MonoBehaviour
    {
        private TMP_Text nameText;
        private GameObject toggleCheckmark;
        protected Building building;
        protected RecipeState recipe;

        protected void Show(Building building, RecipeState recipe, GoodRef good)
        {
            this.building = building;
            this.recipe = recipe;
            nameText.text = good.DisplayName;
            toggleCheckmark.SetActive(recipe.active);
            gameObject.SetActive(true);
        }
    }

    public partial class GathererHutRecipeSlot : BaseRecipeSlot
    {
        public void SetUp(GathererHut hut, RecipeState recipe)
        {
            Show(hut, recipe, hut.GetRecipeModel(recipe).refGood);
        }
    }

    // A camp's recipe with its on/off toggle.
    public partial class CampRecipeSlot : BaseRecipeSlot
    {
        public void SetUp(Camp camp, RecipeState recipe)
        {
            Show(camp, recipe, camp.GetRecipeModel(recipe).refGood);
        }

        public void OnToggleClicked()
        {
            ((Camp)building).SwitchProductionOf(recipe);
            Show(building, recipe, ((Camp)building).GetRecipeModel(recipe).refGood);
        }
    }

    public partial class MineRecipeSlot : BaseRecipeSlot
    {
        private Button toggleButton;
        private TMP_Text progressText;
        private Slider progressBar;

        public void SetUp(Mine mine, RecipeState recipe)
        {
            Show(mine, recipe, mine.GetRecipeModel(recipe).producedGood);
            progressBar.maxValue = mine.GetMaxCharges();
            progressBar.value = mine.GetChargesLeft();
            progressText.text = mine.GetChargesLeft() + "/" + mine.GetMaxCharges();
        }

        public void OnToggleClicked() => ((Mine)building).SwitchProductionOf(recipe);
    }

    public partial class UpgradePerkSlot : MonoBehaviour
    {
        private UIHighlight pickHighlight;
    }

    public partial class BuildingUpgradesPanel : MonoBehaviour
    {
        private Button upgradeButton;
    }
}
