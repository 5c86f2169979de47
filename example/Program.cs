using Obmevik.ExpandedPostgame;
using UnityEngine;

// The mod loader's part: put the plug-in on a GameObject, so Awake binds its config and patches.
new GameObject("BepInEx loader").AddComponent<Plugin>();
EngineHost.Frame();
