/*
 * Holds the options of a trade search and answers whether a station, a commodity or a trade should
 * be rejected. Now is taken once at construction and passed on by the copy constructor, so every
 * age check made with one object measures against the same instant. The trade distance limit is
 * stored squared, so RejectTrade can compare it with a squared length and needs no square root.
 * The commodity checks read average prices and deviation limits from
 * Program.GaldaVan.CommodityStatistics.
 */
using System;
using System.Linq;

using GaldaVan.Elite;
using GaldaVan.Geometry;

namespace GaldaVan.UX
{
    public class SearchParameters
    {
        public InfoAge InfoAgeLimit;
        /// <summary>
        /// Square of the distance limit: a limit of 30 is stored as 900.
        /// </summary>
        public float? TradeDistanceLimitSqr;
        public uint? BelowCR = null;
        public double? StdDevLimit = null;
        public bool AvoidDuplicates = true;
        public uint? TonnageLimit = null;
        public uint? FundsLimit = null;
        public bool ReturnTrip;
        public bool IgnoreImperialSlaves = false;
        public bool IgnoreSlaves = false;
        public bool IgnoreNarcotics = false;
        /// <summary>
        /// Three states: null rejects only stations known to lack a large pad, false rejects none,
        /// and true rejects any station not known to have one.
        /// </summary>
        public bool? LargePadOnly = null;
        public bool? HasBlackMarket = null;

        /// <summary>
        /// Reference instant for the age checks in RejectSourceCommodity and
        /// RejectDestinationCommodity.
        /// </summary>
        public DateTime Now;

        public SearchParameters(InfoAge infoAgeLimit, float? tradeDistanceLimit, uint? belowCR, double? stdDevLimit, bool avoidDuplicates, 
            uint? tonnageLimit, uint? fundsLimit, bool returnTrip, bool ignoreImperialSlaves, bool ignoreSlaves, bool ignoreNarcotics, 
            bool? largePadOnly, bool? hasBlackMarket)
        {
            InfoAgeLimit = infoAgeLimit;
            // A limit of 25 is stored as 625; a null limit stays null and turns the distance test
            // off.
            TradeDistanceLimitSqr = tradeDistanceLimit.HasValue ? tradeDistanceLimit * tradeDistanceLimit : null;
            BelowCR = belowCR;
            StdDevLimit = stdDevLimit;
            AvoidDuplicates = avoidDuplicates;
            TonnageLimit = tonnageLimit;
            FundsLimit = fundsLimit;
            ReturnTrip = returnTrip;            
            IgnoreImperialSlaves = ignoreImperialSlaves;
            IgnoreSlaves = ignoreSlaves;
            IgnoreNarcotics = ignoreNarcotics;
            LargePadOnly = largePadOnly;
            HasBlackMarket = hasBlackMarket;

            Now = DateTime.Now;
        }

        /// <summary>
        /// Copies every field, Now included, so the copy judges data age against the same instant
        /// as its source.
        /// </summary>
        public SearchParameters(SearchParameters copy)
        {
            AvoidDuplicates = copy.AvoidDuplicates;
            InfoAgeLimit = copy.InfoAgeLimit;
            TradeDistanceLimitSqr = copy.TradeDistanceLimitSqr;
            BelowCR = copy.BelowCR;
            StdDevLimit = copy.StdDevLimit;
            TonnageLimit = copy.TonnageLimit;
            FundsLimit = copy.FundsLimit;
            ReturnTrip = copy.ReturnTrip;
            IgnoreImperialSlaves = copy.IgnoreImperialSlaves;
            IgnoreSlaves = copy.IgnoreSlaves;
            IgnoreNarcotics = copy.IgnoreNarcotics;
            LargePadOnly = copy.LargePadOnly;
            HasBlackMarket = copy.HasBlackMarket;

            Now = copy.Now;
        }

        /// <summary>
        /// Returns true to reject. An unknown pad size is rejected only when a large pad is
        /// required.
        /// </summary>
        public bool RejectPadSize(Station station)
        {
            if(LargePadOnly == null)
            {
                return station.HasLargePad != null && station.HasLargePad == false;
            }
            else if(LargePadOnly == false)
            {
                return false;
            }
            /// LargePadOnly == true
            else
            {
                return LargePadOnly == true && (station.HasLargePad == null || station.HasLargePad == false);
            }
        }

        /// <summary>
        /// Same three-state rule as RejectPadSize, applied to the black market.
        /// </summary>
        public bool RejectNoBlackMarket(Station station)
        {
            if(HasBlackMarket == null)
            {
                return station.HasBlackMarket != null && station.HasBlackMarket == false;
            }
            else if(HasBlackMarket == false)
            {
                return false;
            }
            /// HasBlackMarket == true
            else
            {
                return HasBlackMarket == true && (station.HasBlackMarket == null || station.HasBlackMarket == false);
            }
        }

        /// <summary>
        /// Source and destination stations are judged by the same two tests.
        /// </summary>
        public bool RejectSourceStation(Station station)
        {
            return RejectPadSize(station) || RejectNoBlackMarket(station);
        }

        public bool RejectDestinationStation(Station station)
        {
            return RejectPadSize(station) || RejectNoBlackMarket(station);
        }

        /// <summary>
        /// Checks run in order: excluded commodity types, then a price far from the average, then
        /// data that is too old. The first one that matches rejects the commodity.
        /// </summary>
        public bool RejectSourceCommodity(Commodity commodity)
        {
            if (IgnoreImperialSlaves == true)
            {
                if (commodity.Type == CommodityType.Imperial_Slaves) return true;                
            }
            if(IgnoreSlaves == true)
            {
                if (commodity.Type == CommodityType.Slaves) return true;
            }
            if(IgnoreNarcotics == true)
            {
                if (commodity.Type == CommodityType.Narcotics) return true;
            }

            CommodityStatistic comStats = Program.GaldaVan.CommodityStatistics[commodity.Type];
            if (StdDevLimit.HasValue)
            {
                // StdDevLimit only switches this test on; the bound comes from the statistics.
                // With an average of 1000 and a limit of 150, a buy price of 1200 differs by 200
                // and is rejected.
                if (Math.Abs(commodity.BuyPrice.Value - comStats.ForSale.Average) > comStats.ForSale.StdDevLimit)
                {
                    return true;
                }
            }
            // Age is measured from Now as set at construction, not from the current time.
            if (InfoAgeLimit != null && (Now - commodity.LastKnownGood) > InfoAgeLimit.TimeSpan)
            {
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Mirrors RejectSourceCommodity, but tests the sell price against the WillPurchase
        /// statistics.
        /// </summary>
        public bool RejectDestinationCommodity(Commodity commodity)
        {
            if (IgnoreImperialSlaves == true)
            {
                if (commodity.Type == CommodityType.Imperial_Slaves) return true;
            }
            if (IgnoreSlaves == true)
            {
                if (commodity.Type == CommodityType.Slaves) return true;
            }
            if (IgnoreNarcotics == true)
            {
                if (commodity.Type == CommodityType.Narcotics) return true;
            }

            CommodityStatistic comStats = Program.GaldaVan.CommodityStatistics[commodity.Type];
            if (StdDevLimit.HasValue)
            {
                if (Math.Abs(commodity.SellPrice.Value - comStats.WillPurchase.Average) > comStats.WillPurchase.StdDevLimit)
                {
                    return true;
                }
            }            
            if (InfoAgeLimit != null && (Now - commodity.LastKnownGood) > InfoAgeLimit.TimeSpan)
            {
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Rejects a trade that is too long or too profitable. Unlike SearchFilters, a profit equal
        /// to BelowCR passes: with BelowCR 1000, a profit of 1000 is kept and 1001 is rejected.
        /// </summary>
        public bool RejectTrade(Trade trade)
        {
            if (TradeDistanceLimitSqr.HasValue)
            {
                if((trade.SourceSystem.Coordinates - trade.DestinationSystem.Coordinates).LengthSquared() > TradeDistanceLimitSqr.Value)
                {
                    return true;
                }
            }
            if (BelowCR.HasValue)
            {             
                if(trade.Profit() > BelowCR.Value)
                {
                    return true;
                }

                // A return leg is checked whenever it exists, whatever ReturnTrip is set to.
                if (trade.ReturnTrip != null)
                {
                    if(trade.ReturnTrip.Profit() > BelowCR.Value)
                    {
                        return true;
                    }
                }               
            }
            return false;
        }
        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool Valid()
        {
            return true;
        }
    }
}
