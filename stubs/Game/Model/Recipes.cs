// Stand-in for the game: recipe models.
using UnityEngine;

namespace Eremite.Model
{
    public partial class RecipeModel : ScriptableObject
    {
        public string Name => name;
        public float productionTime;
        public GradeModel grade;
        public LocaText gradeDesc;
        public ModelTag[] tags = new ModelTag[0];

        public virtual string GetProducedGood() => null;
    }

    public partial class CampRecipeModel : RecipeModel
    {
        public GoodRef refGood;

        public string RefGood => refGood.Name;

        public override string GetProducedGood() => RefGood;
    }

    public partial class GathererHutRecipeModel : RecipeModel
    {
        public GoodRef refGood;

        public override string GetProducedGood() => refGood.Name;
    }

    public partial class FishingHutRecipeModel : RecipeModel
    {
        public GoodRef refGood;

        public override string GetProducedGood() => refGood.Name;
    }

    public partial class InstitutionRecipeModel : RecipeModel { }
}
