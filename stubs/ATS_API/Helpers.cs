// Stand-in for the modding API's helpers (init event, building behaviour types).
using System;
using System.Collections.Generic;

namespace ATS_API.Helpers
{
    public static partial class EventBus
    {
        // The host invokes this once the game's references are ready.
        public static readonly ApiEvent OnInitReferences = new();
    }

    public partial class ApiEvent
    {
        private readonly List<Action> listeners = new();

        public void AddListener(Action listener) => listeners.Add(listener);
        public void RemoveListener(Action listener) => listeners.Remove(listener);

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }

    public enum BuildingBehaviourTypes { InstitutionToBuild }
}
