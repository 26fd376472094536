/*
 * Packs a system name, station name, id and commodity into one immutable tuple, with read-only
 * properties naming the four positional items.
 */
using System;
using GaldaVan.Elite;

namespace GaldaVan.EDDN
{
    /// <summary>
    /// Deriving from Tuple gives equality and hashing over all four items, so updates with equal
    /// fields compare equal.
    /// </summary>
    public class CommodityUpdate : Tuple<string, string, string, Commodity>
    {
        public CommodityUpdate(string system, string station, string id, Commodity commodity) : base(system, station, id, commodity)
        {
        }

        public string SystemName { get { return Item1; } }

        public string StationName { get { return Item2; } }

        public string Id { get { return Item3; } }

        public Commodity Commodity { get { return Item4; } }
    }
}
