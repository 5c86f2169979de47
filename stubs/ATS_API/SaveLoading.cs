// Stand-in for the modding API's save data (kept per settlement and per cycle, saved as JSON).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ATS_API.SaveLoading
{
    public enum SaveFileState { NewFile, LoadedFile }

    public partial class SaveData
    {
        private readonly Dictionary<string, object> values = new();

        public SaveData() { }
        public SaveData(JObject json) { foreach (var property in json.Properties()) values[property.Name] = property.Value; }

        public void SetValue(string key, object value) => values[key] = value;
        public object GetValue(string key) => values.TryGetValue(key, out var value) ? value : null;

        // A value read back after a reload is a JToken and is converted to T.
        public T GetValueAsObject<T>(string key, T defaultValue = default) => GetValue(key) switch
        {
            null => defaultValue,
            JToken token => token.ToObject<T>(),
            var value => (T)value
        };

        public JObject ToJson() => JObject.FromObject(values);
    }

    public partial class ModSaveData
    {
        public SaveData CurrentCycle { get; set; } = new();
        public SaveData CurrentSettlement { get; set; } = new();

        public string ToJson() => new JObject { ["cycle"] = CurrentCycle.ToJson(), ["settlement"] = CurrentSettlement.ToJson() }.ToString();

        public static ModSaveData FromJson(string text)
        {
            var json = JObject.Parse(text);
            return new ModSaveData { CurrentCycle = new SaveData((JObject)json["cycle"]), CurrentSettlement = new SaveData((JObject)json["settlement"]) };
        }
    }

    public static partial class ModdedSaveManager
    {
        private static readonly Dictionary<string, ModSaveData> data = new();
        private static readonly Dictionary<string, string> saved = new();
        private static readonly Dictionary<string, Action<ModSaveData, SaveFileState>> listeners = new();

        public static ModSaveData GetSaveData(string guid)
        {
            if (!data.TryGetValue(guid, out var save)) data[guid] = save = new ModSaveData();
            return save;
        }

        public static void ListenForLoadedSaveData(string guid, Action<ModSaveData, SaveFileState> listener) =>
            listeners[guid] = listeners.GetValueOrDefault(guid) + listener;

        public static void StopListeningForLoadedSaveData(string guid, Action<ModSaveData, SaveFileState> listener) =>
            listeners[guid] = listeners.GetValueOrDefault(guid) - listener;

        public static void SaveModdedData(string guid) => saved[guid] = GetSaveData(guid).ToJson();

        // Host side: the JSON text last saved for a plug-in (null if never saved).
        public static string SavedText(string guid) => saved.GetValueOrDefault(guid);

        // Host side: saves every plug-in's data, as the game does when it saves.
        public static void SaveAll()
        {
            foreach (var guid in data.Keys.ToList()) SaveModdedData(guid);
        }

        // Host side: a new settlement starts with empty settlement data in the same cycle.
        public static void BeginSettlement()
        {
            foreach (var save in data.Values) save.CurrentSettlement = new SaveData();
        }

        // Host side: a new cycle starts with empty cycle and settlement data.
        public static void BeginCycle()
        {
            foreach (var save in data.Values)
            {
                save.CurrentCycle = new SaveData();
                save.CurrentSettlement = new SaveData();
            }
        }

        // Host side: drops unsaved data, rebuilds every plug-in's data from its saved JSON and raises the listeners.
        public static void ReloadSaved()
        {
            data.Clear();
            foreach (var pair in saved) data[pair.Key] = ModSaveData.FromJson(pair.Value);
            foreach (var pair in listeners.ToList()) pair.Value?.Invoke(GetSaveData(pair.Key), SaveFileState.LoadedFile);
        }
    }
}
