// Stand-in for the modding API's building registration and builders.
using System.Linq;
using ATS_API.Helpers;
using ATS_API.Localization;
using Eremite.Buildings;
using Eremite.Controller;
using UnityEngine;

namespace ATS_API.Buildings
{
    public static partial class BuildingManager
    {
        // Names the model "<guid>_<name>" and adds it to the game's content so lookups by name find it.
        public static void AddBuilding(string guid, string name, BuildingModel model, BuildingBehaviourTypes behaviour)
        {
            var settings = MainController.Instance.Settings;
            model.name = guid + "_" + name;
            settings.Buildings = settings.Buildings.Append(model).ToArray();
            if (behaviour == BuildingBehaviourTypes.InstitutionToBuild)
                settings.Institutions = settings.Institutions.Append((InstitutionModel)model).ToArray();
            settings.ResetBuildingsCache();
        }
    }

    public partial class InstitutionBuildingBuilder
    {
        public InstitutionModel Model { get; }

        public InstitutionBuildingBuilder(InstitutionModel model) { Model = model; }

        public void SetDisplayName(string text, SystemLanguage language) =>
            Model.displayName = LocalizationManager.AddText(Model.name + "_displayName", text, language);

        public void SetDescription(string text, SystemLanguage language) =>
            Model.SetDescriptionText(LocalizationManager.AddText(Model.name + "_description", text, language));
    }
}
