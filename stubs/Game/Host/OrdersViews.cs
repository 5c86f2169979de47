// Stand-in for the game, host side: the settlement scene's orders views (button, HUD, popup with its slots, pick popup).
using System.Collections.Generic;
using Eremite.View.HUD;
using Eremite.View.HUD.Orders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite
{
    public static partial class GameHost
    {
        private const int OrderSlots = 6;

        // The views as the scene has them, their references and click listeners set as in the prefabs.
        private static void CreateOrdersViews()
        {
            new GameObject("Orders Button").AddComponent<OrdersPopupButton>();
            new GameObject("Orders HUD").AddComponent<OrdersHUD>();
            var pickPopup = new GameObject("Order Pick Popup").AddComponent<OrderPickPopup>();
            pickPopup.gameObject.SetActive(false);
            var popup = new GameObject("Orders Popup").AddComponent<OrdersPopup>();
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(popup.transform, false);
            Set(popup, "content", content.transform);
            Set(popup, "layout", content.AddComponent<View.GridLayout>());
            var slots = new List<OrderSlot>();
            Set(popup, "slots", slots);
            for (int i = 0; i < OrderSlots; i++)
            {
                var slot = Child<OrderSlot>("Order Slot " + i, content.transform);
                var active = Child<OrderActiveSlot>("Active", slot.transform);
                var complete = Child<Button>("Complete", active.transform);
                Child<TextMeshProUGUI>("Text", complete.transform).text = "Complete";
                complete.onClick.AddListener(active.Complete);
                var track = Child<Toggle>("Track", active.transform);
                track.onValueChanged.AddListener(active.SwitchTracking);
                Set(active, "completeButton", complete);
                Set(active, "trackToggle", track);
                var toPick = Child<OrderToPickSlot>("To Pick", slot.transform);
                toPick.gameObject.AddComponent<Button>().onClick.AddListener(toPick.OnClick);
                Set(toPick, "pickPopup", pickPopup);
                Set(slot, "active", active);
                Set(slot, "toPick", toPick);
                slots.Add(slot);
            }
            popup.gameObject.SetActive(false);
        }

        private static T Child<T>(string name, Transform parent) where T : Component
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent, false);
            return child.AddComponent<T>();
        }
    }
}
