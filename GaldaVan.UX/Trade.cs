/*
 * Models a trade route in which a commodity is bought at a source station and sold at a
 * destination, with an optional return leg. It works out the route's profit for a given tonnage
 * and funds limit. Also declares plain structs that hold average and standard-deviation figures
 * for the for-sale and will-purchase sides of a commodity.
 */
using GaldaVan.Elite;

namespace GaldaVan.UX
{
    /// <summary>
    /// Shows a route in the debugger as system:station-&gt;commodity-&gt;system:station.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{SourceSystem.Name}:{SourceStation.Name}->{SourceCommodity.TypeName}->{DestinationSystem.Name}:{DestinationStation.Name}")]
    public class Trade
    {
        public Elite.StarSystem SourceSystem;
        public Elite.Station SourceStation;
        /// <summary>
        /// SourceCommodity supplies the buy price and DestinationCommodity the sell price in both
        /// profit methods.
        /// </summary>
        public Elite.Commodity SourceCommodity;

        public Elite.StarSystem DestinationSystem;
        public Elite.Station DestinationStation;
        public Elite.Commodity DestinationCommodity;

        /// <summary>
        /// Optional trade for the way back; only ProfitWithReturn reads it.
        /// </summary>
        public Trade ReturnTrip = null;

        public Trade(Elite.StarSystem ss, Elite.Station sa, Elite.Commodity sc, Elite.StarSystem ds, Elite.Station da, Elite.Commodity dc)
        {
            SourceSystem = ss;
            SourceStation = sa;
            SourceCommodity = sc;
            DestinationSystem = ds;
            DestinationStation = da;
            DestinationCommodity = dc;
        }

        public Trade(Elite.StarSystem ss, Elite.Station sa, Elite.Commodity sc, Elite.StarSystem ds, Elite.Station da, Elite.Commodity dc, Trade returnTrip)
        {
            SourceSystem = ss;
            SourceStation = sa;
            SourceCommodity = sc;
            DestinationSystem = ds;
            DestinationStation = da;
            DestinationCommodity = dc;
            ReturnTrip = returnTrip;
        }

        /// <summary>
        /// Profit is the destination sell price minus the source buy price, times the tonnage,
        /// which defaults to 1. A funds limit caps the tonnage at the whole tons affordable: with
        /// funds 1000, buy price 300, sell price 350 and tonnage 10, affordable is 3, so profit is
        /// 3 * 50 = 150.
        /// </summary>
        public uint Profit(uint? tonnage = null, uint? fundLimit = null)
        {
            if (tonnage == null)
                tonnage = 1;
            if (fundLimit != null)
            {
                uint affordable = fundLimit.Value / SourceCommodity.BuyPrice.Value;
                tonnage = (affordable < tonnage ? affordable : tonnage);
                return tonnage.Value * (DestinationCommodity.SellPrice.Value - SourceCommodity.BuyPrice.Value);
            }
            else
                return tonnage.Value * (DestinationCommodity.SellPrice.Value - SourceCommodity.BuyPrice.Value);
        }

        /// <summary>
        /// Adds the return trip's Profit to this leg's profit, using the same tonnage and funds
        /// limit as inputs.
        /// </summary>
        public uint ProfitWithReturn(uint? tonnage = null, uint? fundsLimit = null)
        {
            if (tonnage == null)
                tonnage = 1;
            if (fundsLimit != null)
            {
                // The requested tonnage is kept in tons so the return leg gets it uncapped; that
                // leg then applies the full funds limit to its own buy price.
                uint tons = tonnage ?? 1;
                uint affordable = fundsLimit.Value / SourceCommodity.BuyPrice.Value;
                tonnage = (affordable < tonnage ? affordable : tonnage.Value);
                uint profit = (tonnage.Value * (DestinationCommodity.SellPrice.Value - SourceCommodity.BuyPrice.Value));
                if (ReturnTrip != null)
                    profit += ReturnTrip.Profit(tons, fundsLimit);
                return profit;
            }
            else
            {
                uint profit = tonnage.Value * (DestinationCommodity.SellPrice.Value - SourceCommodity.BuyPrice.Value);
                if (ReturnTrip != null)
                    profit += ReturnTrip.Profit(tonnage, fundsLimit);
                return profit;
            }
        }
    }

    /// <summary>
    /// Pairs the statistics for the for-sale and will-purchase sides of one commodity.
    /// </summary>
    public struct CommodityStatistic
    {
        public Statistic ForSale;
        public Statistic WillPurchase;
    }

    public struct Statistic
    {
        public double Average;
        public double StdDev;
        public double StdDevLimit;
    }
}
