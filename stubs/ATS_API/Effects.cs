// Stand-in for the modding API's effect and order registration.
using System.Collections.Generic;
using System.Linq;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Orders;
using UnityEngine;

namespace ATS_API.Effects
{
    public partial class NewEffectData<T> where T : EffectModel
    {
        public T EffectModel;
    }

    public static partial class EffectManager
    {
        private static readonly List<EffectModel> pending = new();

        // Creates the effect named "<guid>_<name>"; Tick adds it to the game's content.
        public static NewEffectData<T> CreateEffect<T>(string guid, string name) where T : EffectModel
        {
            var model = ScriptableObject.CreateInstance<T>();
            model.name = guid + "_" + name;
            pending.Add(model);
            return new NewEffectData<T> { EffectModel = model };
        }

        public static void Tick()
        {
            var settings = MainController.Instance.Settings;
            settings.effects = settings.effects.Concat(pending).ToArray();
            pending.Clear();
        }
    }
}

namespace ATS_API.Orders
{
    public partial class NewOrderData
    {
        public OrderModel Model;
    }

    public static partial class OrdersManager
    {
        private static readonly List<OrderModel> pending = new();

        // Creates the order named "<guid>_<name>"; Tick adds it to the game's content.
        public static NewOrderData New(string guid, string name)
        {
            var model = ScriptableObject.CreateInstance<OrderModel>();
            model.name = guid + "_" + name;
            pending.Add(model);
            return new NewOrderData { Model = model };
        }

        public static void Tick()
        {
            var settings = MainController.Instance.Settings;
            settings.orders = settings.orders.Concat(pending).ToArray();
            pending.Clear();
        }
    }
}
