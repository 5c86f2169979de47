/*
 * Adds three extra gatherer camps, each cloned from an existing camp and holding the merged
 * recipes of its source camps, which harvest a chosen node of the current biome without a placed
 * deposit. Register builds the models and appends them to Settings, clearing the settings' lookup
 * caches. Nodes and Pool list the eligible nodes per kind, cached until the biome changes.
 * Selected and Next read and cycle each hut's choice kept in GameIntegration.State. Harvested
 * counts the charges used and updates stats, and Deposit lets a non-deposit node be passed where a
 * deposit model is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ATS_API.Localization;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Model;
using Eremite.Services;
using Eremite.WorldMap;
using UniRx;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class SustainableCamps : Serviceable
    {
        /// <summary>
        /// One camp kind: a prefixed building name, a display title and the names of the buildings
        /// whose recipes it merges; Model stays null until Register creates it.
        /// </summary>
        internal sealed class Kind
        {
            internal string Name;
            internal string Title;
            internal string[] Sources;
            internal GathererHutModel Model;
            internal Kind(string id, string title, params string[] sources)
            {
                // For, Is and Sources match this prefixed name against Building.ModelName.
                Name = "obmevik.expandedpostgame_" + id;
                Title = title;
                Sources = sources;
            }
        }
        /// <summary>
        /// The first source of each kind is cloned as the base model and cast to GathererHutModel,
        /// so it must be a gatherer camp.
        /// </summary>
        internal static readonly Kind[] Kinds = new[]
        {
            new Kind("WildlifeLodge", "Wildlife Lodge", "Trapper's Camp", "Fishing Hut"),
            new Kind("ForagersGarden", "Forager's Garden", "Forager's Camp", "Herbalist's Camp"),
            new Kind("MaterialsYard", "Materials Yard", "Stonecutter's Camp", "Harvester Camp")
        };
        /// <summary>
        /// Deposit models built by Deposit for nodes that are not deposits, keyed by node name and
        /// reused on later calls.
        /// </summary>
        private static readonly Dictionary<string, ResourceDepositModel> adapters = new Dictionary<string, ResourceDepositModel>();
        /// <summary>
        /// Node lists per kind name, valid only for cachedBiome; Nodes clears them when the biome
        /// changes.
        /// </summary>
        private static readonly Dictionary<string, ResourceModel[]> pools = new Dictionary<string, ResourceModel[]>();
        private static BiomeModel cachedBiome;
        /// <summary>
        /// Raised once for each deposit that Harvested reports as depleted, never for lakes.
        /// </summary>
        internal static readonly Subject<Unit> NodeDepleted = new Subject<Unit>();
        /// <summary>
        /// Returns null for a null building or for any building that is not one of the kinds.
        /// </summary>
        internal static Kind For(Building b)
        {
            return b == null ? null : Kinds.FirstOrDefault(k => k.Name == b.ModelName);
        }
        internal static bool Is(Building b)
        {
            return For(b) != null;
        }
        /// <summary>
        /// An actor counts only if it has a workplace and that workplace is one of these camps.
        /// </summary>
        internal static bool Is(Actor a)
        {
            return a != null && a.HasWorkplace() && Is(a.GetWorkplace());
        }
        /// <summary>
        /// An unknown name yields an empty sequence rather than null.
        /// </summary>
        internal static IEnumerable<string> Sources(string name)
        {
            return Kinds.FirstOrDefault(k => k.Name == name)?.Sources ?? Array.Empty<string>();
        }
        internal static void Register()
        {
            foreach (Kind kind in Kinds)
            {
                // Kinds whose name is already in Settings.Buildings are skipped, so calling
                // Register again adds no duplicates.
                if (!Settings.Buildings.Any(b => b.Name == kind.Name))
                {
                    GathererHutModel source = (GathererHutModel)Settings.GetBuilding(kind.Sources[0]);
                    GathererHutModel model = UnityEngine.Object.Instantiate(source);
                    model.name = kind.Name;
                    model.initiallyEssential = false;
                    model.canBePicked = false;
                    model.replaces = null;
                    model.maxAmount = 0;
                    model.dlc = DLCType.Base;
                    model.displayName = LocalizationManager.ToLocaText(GameIntegration.Id, kind.Name, "name", kind.Title, SystemLanguage.English);
                    // The description field is set through reflection instead of a direct
                    // assignment.
                    AccessTools.Field(typeof(BuildingModel), "description").SetValue(model, LocalizationManager.ToLocaText(GameIntegration.Id, kind.Name, "description", "Sustainably gathers the local biome's large resource nodes. Choose which resource to gather.", SystemLanguage.English));
                    List<GathererHutRecipeModel> recipes = new List<GathererHutRecipeModel>();
                    foreach (BuildingModel b in kind.Sources.Select(Settings.GetBuilding))
                    {
                        if (b is GathererHutModel hut) recipes.AddRange(hut.recipes);
                        // Fishing recipes are a different type. Each one is rebuilt by cloning the
                        // base camp's first recipe and copying the good, time, grade and tags. The
                        // copies are also appended to the global recipe arrays so that lookups
                        // there find them.
                        if (b is FishingHutModel fish)
                        {
                            foreach (FishingHutRecipeModel recipe in fish.recipes)
                            {
                                GathererHutRecipeModel copy = UnityEngine.Object.Instantiate(source.recipes[0]);
                                copy.name = kind.Name + "_" + recipe.Name;
                                copy.refGood = recipe.refGood;
                                copy.productionTime = recipe.productionTime;
                                copy.grade = recipe.grade;
                                copy.gradeDesc = recipe.gradeDesc;
                                copy.tags = recipe.tags.Concat(source.recipes[0].tags).Distinct().ToArray();
                                recipes.Add(copy);
                                Settings.gatherersHutsRecipes = Settings.gatherersHutsRecipes.Concat(new[] { copy }).ToArray();
                                Settings.recipes = Settings.recipes.Concat(new RecipeModel[] { copy }).ToArray();
                            }
                        }
                    }
                    // The tags are the union of all the source buildings' tags.
                    model.tags = kind.Sources.Select(Settings.GetBuilding).SelectMany(b => b.tags).Distinct().ToArray();
                    // Keeps one recipe per produced good, the one with the highest grade. For
                    // example, if two sources both make the same good at grades 1 and 2, only the
                    // grade 2 recipe stays.
                    model.recipes = recipes.GroupBy(x => x.GetProducedGood()).Select(g => g.OrderByDescending(x => x.grade.level).First()).ToArray();
                    // The prefab copy is parented under an inactive holder, so it stays inactive
                    // in the scene while serving as a template.
                    GameObject holder = new GameObject(kind.Title + " Prefab");
                    holder.transform.SetParent(Plugin.Instance.transform, false);
                    holder.SetActive(false);
                    model.prefab = UnityEngine.Object.Instantiate(source.prefab, holder.transform);
                    // The copied prefab points back to the new model instead of the source model.
                    model.prefab.model = model;
                    SustainableCampArt.Configure(model, source);
                    LumberjackArt.Recolor(model.prefab.gameObject);
                    model.icon = LumberjackArt.CyanIcon(source.icon);
                    kind.Model = model;
                    Settings.Buildings = Settings.Buildings.Concat(new BuildingModel[] { model }).ToArray();
                    // Cleared after each added building so that lookups by name see the new model.
                    ResetCache("buildingsCache");
                }
            }
            // The recipe caches are cleared after the loop because fishing recipe copies may have
            // been added.
            ResetCache("gatherersHutsRecipesCache");
            ResetCache("recipesCache");
            foreach (BiomeModel biome in Settings.biomes.Where(b => !b.isTutorialBiome && b.gladesDeposits != null))
            {
                // Logs, for each non-tutorial biome with glade deposits, how many nodes each kind
                // could pick there.
                Plugin.Instance.Log("Sustainable camp options in " + biome.Name + ": " + string.Join(", ", Kinds.Select(k => k.Title + "=" + Pool(biome, k).Length)));
            }
        }
        /// <summary>
        /// Reads the named cache object from Settings and nulls its inner "cache" field.
        /// </summary>
        private static void ResetCache(string name)
        {
            object cache = AccessTools.Field(typeof(Eremite.Model.Settings), name).GetValue(Settings);
            AccessTools.Field(cache.GetType(), "cache").SetValue(cache, null);
        }
        /// <summary>
        /// Collects deposits from every glade deposit level with a positive amount. It keeps active
        /// Large nodes, plus Medium nodes in "The Marshlands", and only those the kind has a recipe
        /// for at or above the node's minimum grade. The result is deduplicated and sorted by name
        /// with an ordinal comparison, so the order that Next cycles through is stable.
        /// </summary>
        private static ResourceModel[] Pool(BiomeModel biome, Kind kind)
        {
            if (kind.Model == null || biome.gladesDeposits == null) return Array.Empty<ResourceModel>();
            return biome.gladesDeposits.levels.SelectMany(l => l.chances).Where(c => c.amount > 0 && c.deposit != null).Select(c => (ResourceModel)c.deposit)
                .Where(n => n.isActive && (n.type == ResourceSize.Large || (n.type == ResourceSize.Medium && biome.Name == "The Marshlands")) && kind.Model.recipes.Any(r => r.GetProducedGood() == n.GoodName && r.grade.level >= n.minGradeToCollect.level))
                .Distinct().OrderBy(n => n.Name, StringComparer.Ordinal).ToArray();
        }
        internal static ResourceModel[] Nodes(Kind kind)
        {
            // A biome change invalidates every cached pool, because the pools depend on the biome.
            if (cachedBiome != Biome)
            {
                cachedBiome = Biome;
                pools.Clear();
            }
            if (!pools.TryGetValue(kind.Name, out ResourceModel[] nodes))
            {
                nodes = Pool(Biome, kind);
                pools[kind.Name] = nodes;
            }
            return nodes;
        }
        internal static ResourceModel[] Nodes(GathererHut hut)
        {
            return Nodes(For(hut));
        }
        /// <summary>
        /// Returns the stored choice for this hut Id if it is still in the list, otherwise the
        /// first node. Returns null when the list is empty.
        /// </summary>
        internal static ResourceModel Selected(GathererHut hut)
        {
            ResourceModel[] nodes = Nodes(hut);
            if (GameIntegration.State != null && GameIntegration.State.SustainableNodeChoices.TryGetValue(hut.Id, out string choice))
            {
                return nodes.FirstOrDefault(n => n.Name == choice) ?? nodes.FirstOrDefault();
            }
            return nodes.FirstOrDefault();
        }
        internal static void Next(GathererHut hut)
        {
            ResourceModel[] nodes = Nodes(hut);
            // With fewer than two nodes there is nothing to cycle.
            if (nodes.Length < 2 || GameIntegration.State == null) return;
            int index = Array.IndexOf(nodes, Selected(hut));
            // The index wraps around: with 3 nodes and the selection at index 2, (2 + 1) % 3 = 0
            // selects the first node again.
            GameIntegration.State.SustainableNodeChoices[hut.Id] = nodes[(index + 1) % nodes.Length].Name;
            SustainableCampArt.Decorate(hut);
            OutpostWindow.PlayUpgradeButtonSound();
        }
        internal static GathererHutRecipeModel Recipe(GathererHut hut, ResourceModel node)
        {
            // First throws if no recipe makes the node's good. Nodes from Pool always have such a
            // recipe.
            return hut.model.recipes.First(r => r.GetProducedGood() == node.GoodName);
        }
        internal static ResourceModel Resource(string name)
        {
            // Searches deposits, then lakes, by name, and throws if neither holds the name.
            return Settings.ResourcesDeposits.Cast<ResourceModel>().Concat(Settings.Lakes).First(n => n.Name == name);
        }
        internal static void Harvested(GathererHut hut, CampProductionState production)
        {
            PostgameState state = GameIntegration.State;
            if (state == null) return;
            ResourceModel resource = Resource(production.resourceModel);
            // Deposits add the effect bonus for their size to the base charges, and lakes use
            // their base charges.
            int charges = resource.charges;
            if (resource is ResourceDepositModel)
            {
                charges += EffectsService.GetRawDepositsChargesBonus(resource.type);
            }
            if (resource is ResourceDepositModel)
            {
                StateService.Stats.depositsChargesUsed++;
            }
            // Removal stats are updated only when RecordSustainableHarvest returns true for this
            // hut and node.
            if (!state.RecordSustainableHarvest(hut.Id, resource.Name, charges)) return;
            if (resource is LakeModel)
            {
                StateService.Stats.lakesRemoved++;
                return;
            }
            StateService.Stats.depositsRemoved++;
            StateService.Stats.depositsDepleted.TryGetValue(resource.Name, out int amount);
            StateService.Stats.depositsDepleted[resource.Name] = amount + 1;
            NodeDepleted.OnNext(Unit.Default);
        }
        /// <summary>
        /// Deposits are returned as they are. Any other node, such as a lake, gets a
        /// ResourceDepositModel built once with its production, charges, size and grade fields
        /// copied.
        /// </summary>
        internal static ResourceDepositModel Deposit(ResourceModel node)
        {
            if (node is ResourceDepositModel deposit) return deposit;
            if (!adapters.TryGetValue(node.Name, out ResourceDepositModel adapter))
            {
                adapter = ScriptableObject.CreateInstance<ResourceDepositModel>();
                adapter.name = node.Name;
                adapter.production = node.production;
                adapter.extraProduction = node.extraProduction;
                adapter.charges = node.charges;
                adapter.type = node.type;
                adapter.displayName = node.displayName;
                adapter.size = node.size;
                adapter.minGradeToCollect = node.minGradeToCollect;
                adapters.Add(node.Name, adapter);
            }
            return adapter;
        }
    }
}
