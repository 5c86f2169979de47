// Stand-in for the game: trade routes (a town's offer taken as a route up to the routes amount, standing gained when it arrives).
using System.Collections.Generic;
using System.Linq;
using Eremite.Model.State;

namespace Eremite.Model.Configs
{
    public partial class TradeRoutesConfig
    {
        public int routesAmount;
        public float routeTime;
        public int standingPerRoute;
    }
}

namespace Eremite.Model.State
{
    public partial class TradeRouteState
    {
        public TradeTownState town;
        public float timeLeft;
    }
}

namespace Eremite.Services
{
    public partial class TradeState
    {
        public List<TradeRouteState> routes = new List<TradeRouteState>();
    }

    public partial class TradeRoutesService
    {
        // Each frame: routes under way travel, one that arrives raises its town's standing; every town's offers are made up.
        public void Update()
        {
            var trade = StateService.Trade;
            foreach (var route in trade.routes.ToList())
            {
                route.timeLeft -= GameServices.GameTimeService.DeltaTime;
                if (route.timeLeft > 0)
                {
                    continue;
                }
                trade.routes.Remove(route);
                AddStanding(route.town, Settings.tradeRoutesConfig.standingPerRoute);
            }
            var generator = new TradeRoutesGenerator();
            foreach (var town in trade.tradeTowns)
            {
                generator.GenerateMissingOffersFor(town);
            }
        }

        public bool CanAcceptRoute()
        {
            return StateService.Trade.routes.Count < GameServices.EffectsService.GetTradeRoutesAmount();
        }

        // The player takes a town's offer: it sets out as a route while fewer routes than the game allows are under way.
        public bool AcceptOffer(TradeTownState town, TradeOfferState offer)
        {
            if (!CanAcceptRoute() || !town.offers.Remove(offer))
            {
                return false;
            }
            StateService.Trade.routes.Add(new TradeRouteState { town = town, timeLeft = Settings.tradeRoutesConfig.routeTime });
            return true;
        }
    }
}
