/*
 * Narrows a list of trades to those whose commodity data is recent enough, whose two systems are
 * close enough, whose stations sit near enough to their star, and whose profit lies strictly
 * between a lower and an upper bound. Each unset limit is first replaced by its widest value, so
 * that test lets every trade through. When the search parameters ask for a return trip, the return
 * leg's profit must also fall inside the same band, unless the trade has no return leg.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVan.Elite;

namespace GaldaVan.UX
{
    public class SearchFilters
    {
        /// <summary>
        /// May be null, which lifts the age limit for that side of the trade.
        /// </summary>
        public InfoAge SourceCommodityInfoAge;
        public InfoAge DestinationCommodityInfoAge;

        public float? MaximumDistance_Ly = null;
        public uint? BelowCR = null;
        public uint? AboveCR = null;
        public float? MaximumStationDistance_Ls = null;

        public SearchFilters(float? maximumDistance_Ly, InfoAge srcInfoAge, InfoAge dstInfoAge, uint? belowCR, uint? aboveCR, float? ls) 
        {
            MaximumDistance_Ly = maximumDistance_Ly;
            SourceCommodityInfoAge = srcInfoAge;
            DestinationCommodityInfoAge = dstInfoAge;
            BelowCR = belowCR;
            AboveCR = aboveCR;
            MaximumStationDistance_Ls = ls;
        }
        
        public List<Trade> Filter(List<Trade> trades, SearchParameters searchParameters)
        {
            DateTime now = DateTime.Now;
            // An unset limit becomes the widest value of its type, so the comparisons below never
            // fail on it.
            float maxDistance_Ly = MaximumDistance_Ly.HasValue ? MaximumDistance_Ly.Value : float.MaxValue;
            float maxdistance_Ls = MaximumStationDistance_Ls.HasValue ? MaximumStationDistance_Ls.Value : float.MaxValue;
            uint belowCR = BelowCR.HasValue ? BelowCR.Value : uint.MaxValue;
            // With no lower bound this is zero, so a trade must still show a profit above zero to
            // be kept.
            uint aboveCR = AboveCR.HasValue ? AboveCR.Value : uint.MinValue;
            TimeSpan srcAge = SourceCommodityInfoAge != null ? (TimeSpan)SourceCommodityInfoAge : TimeSpan.MaxValue;
            TimeSpan dstAge = DestinationCommodityInfoAge != null ? (TimeSpan)DestinationCommodityInfoAge : TimeSpan.MaxValue;            

            // Filter through the return trip if requested.
            if(searchParameters.ReturnTrip == true)
            {
                // Both profit bounds are strict: with belowCR 1000 and aboveCR 200, profits of
                // 1000 and 200 are dropped and 999 is kept. A station with no known distance from
                // its star passes the distance test.
                return  (from trade in trades
                            where now - trade.SourceCommodity.LastKnownGood <= srcAge && now - trade.DestinationCommodity.LastKnownGood <= dstAge
                            where (trade.SourceSystem.Coordinates - trade.DestinationSystem.Coordinates).Length() <= maxDistance_Ly
                                && (!trade.SourceStation.DistanceFromStar_Ls.HasValue || trade.SourceStation.DistanceFromStar_Ls.Value <= maxdistance_Ls)
                                && (!trade.DestinationStation.DistanceFromStar_Ls.HasValue || trade.DestinationStation.DistanceFromStar_Ls.Value <= maxdistance_Ls)
                                    && (trade.Profit() < belowCR && trade.Profit() > aboveCR)
                            where trade.ReturnTrip == null || (trade.ReturnTrip.Profit() < belowCR && trade.ReturnTrip.Profit() > aboveCR)
                            select trade
                        ).ToList();
            }
            // No return trip, ignore those that may be over the limit.
            else
            {
                // Same tests as the return-trip branch, but the return leg's profit is not
                // checked.
                return (from trade in trades
                            where now - trade.SourceCommodity.LastKnownGood <= srcAge && now - trade.DestinationCommodity.LastKnownGood <= dstAge
                            where (trade.SourceSystem.Coordinates - trade.DestinationSystem.Coordinates).Length() <= maxDistance_Ly
                                && (!trade.SourceStation.DistanceFromStar_Ls.HasValue || trade.SourceStation.DistanceFromStar_Ls.Value <= maxdistance_Ls)
                                && (!trade.DestinationStation.DistanceFromStar_Ls.HasValue || trade.DestinationStation.DistanceFromStar_Ls.Value <= maxdistance_Ls)
                                    && (trade.Profit() < belowCR && trade.Profit() > aboveCR)
                            select trade
                        ).ToList();
            }            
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
