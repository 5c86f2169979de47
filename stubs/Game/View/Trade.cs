// Stand-in for the game: the trade view's towns panel (each town's standing and its offers).
using System.Linq;
using Eremite.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite.View.HUD.TradeRoutes
{
    // A row per trading town: its standing label and a button for each of its offers.
    public partial class TradeTownsPanel : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
            SetUpSlots();
        }

        public void Hide() => gameObject.SetActive(false);

        private void SetUpSlots()
        {
            foreach (var row in transform.Cast<Transform>().ToList()) DestroyImmediate(row.gameObject);
            var service = Serviceable.GameServices.TradeRoutesService;
            var towns = Serviceable.StateService.Trade.tradeTowns;
            for (int i = 0; i < towns.Count; i++)
            {
                var town = towns[i];
                var row = Element("Town " + (i + 1), transform);
                Element("Standing", row).gameObject.AddComponent<TextMeshProUGUI>().text = service.GetStandingLabelFor(town);
                foreach (var offer in town.offers)
                {
                    var button = Element("Offer", row).gameObject.AddComponent<Button>();
                    button.interactable = service.CanAcceptRoute();
                    button.onClick.AddListener(() => { service.AcceptOffer(town, offer); SetUpSlots(); });
                }
            }
        }

        private static Transform Element(string name, Transform parent)
        {
            var element = new GameObject(name, typeof(RectTransform)).transform;
            element.SetParent(parent, false);
            return element;
        }
    }
}
