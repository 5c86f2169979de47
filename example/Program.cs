using ATS_API.Helpers;
using Eremite;
using Obmevik.ExpandedPostgame;
using UnityEngine;

// The mod loader's part: put the plug-in on a GameObject, so Awake binds its config and patches.
new GameObject("BepInEx loader").AddComponent<Plugin>();
// The game's part: its content, the init event on which the plug-in registers its models,
// then a settlement whose frames run the plug-in's Update.
GameHost.LoadContent();
EventBus.OnInitReferences.Invoke();
GameHost.StartSettlement();
GameHost.Frame(10);
