// Stand-in for the game, host side: the settlement HUD's trade towns panel, hidden until the player opens it.
using Eremite.View.HUD.TradeRoutes;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        public static TradeTownsPanel TradePanel => Object.FindObjectOfType<TradeTownsPanel>(true);

        private static void CreateTradePanel(Canvas canvas) => Popup<TradeTownsPanel>("Trade Towns Panel", canvas);
    }
}
