/*
 * Represents one station and the latest known data for its market. Regular commodities sit in an
 * array indexed by CommodityType, with two parallel arrays for the types it sells and buys.
 * Unknown-typed commodities go into Rares, keyed by their original name. UpdateCommodity fills
 * these stores and accepts a commodity only when its slot is empty or the update carries a later
 * LastKnownGood.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace GaldaVan.Elite
{
	[DebuggerDisplay("{Name} {LastKnownGood} {DistanceFromStar_Ls} {HasLargePad} {HasBlackMarket}")]
	public class Station
	{
		public System.Guid StationGuid = System.Guid.Empty;
		public System.Guid RelayGuid;
		public System.Guid UploaderGuid;
		public string Name = "[Station]";
		public System.DateTime LastKnownGood = System.DateTime.MinValue;
		public float? DistanceFromStar_Ls = null;
		public bool? HasLargePad = null;
		public bool? HasBlackMarket = null;

		/// <summary>
		/// The length is the largest enum value plus one, so every CommodityType can index the
		/// array directly; slots without data stay null.
		/// </summary>
		Commodity[] myCommodities = new Commodity[1 + Enum.GetValues(typeof(CommodityType)).Cast<int>().Max()];
		public Commodity[] CommoditiesForSale = new Commodity[1 + Enum.GetValues(typeof(CommodityType)).Cast<int>().Max()];
		public Commodity[] CommoditiesWillPurchase = new Commodity[1 + Enum.GetValues(typeof(CommodityType)).Cast<int>().Max()];

		public StarSystem StarSystem;

		public object Tag;

		public Dictionary<string, Commodity> Rares;
		public bool HasRares
		{
			get
			{
				return (Rares != null && Rares.Count > 0);
			}
		}

		public bool IsTrading
		{
			get
			{
				// Returns true as soon as any regular slot is filled; otherwise it returns true
				// only when rares exist.
				foreach (Commodity cargo in myCommodities)
				{
					if (cargo != null)
					{
						return true;
					}
				}

				return HasRares;
			}
		}

		public Commodity[] RaresForSale()
		{
			// Returns null, not an empty array, when the station has no rares.
			if (!HasRares)
			{
				return null;
			}
			return Rares.Values.ToArray();
		}
		public Commodity[] CommoditiesNonNull
		{
			get
			{
				return (from comm in myCommodities
						where comm != null
						select comm).ToArray();
			}
		}

		public Commodity[] CommoditiesAll
		{
			get
			{
				// Exposes the internal array itself, nulls included, so writes through it change
				// the station. Stations.Merge feeds each element to UpdateCommodity, which skips
				// the nulls.
				return myCommodities;
			}
		}

		public Commodity GetCommodity(CommodityType type)
		{
			return myCommodities[(int)type];
		}

		public Station(string name)
		{
			// The name is kept as given here, whereas the full constructor passes it through
			// ScrubNames before it becomes the Stations dictionary key.
			Name = name;
		}

		public Station(Guid stationGuid, string name, DateTime lastKnownGood, float? ls, bool? hasLargePad, bool? hasBlackMarket, System.Guid relayGuid, System.Guid uploaderGuid)
		{
			StationGuid = stationGuid;
			Name = ScrubNames(name);
			LastKnownGood = lastKnownGood;
			DistanceFromStar_Ls = ls;
			HasLargePad = hasLargePad;
			HasBlackMarket = hasBlackMarket;
			RelayGuid = relayGuid;
			UploaderGuid = uploaderGuid;
		}

		public void UpdateCommodity(Commodity commodityUpdate)
		{
			Commodity currentCommodity = null;

			// A null update is ignored, which lets callers pass the empty slots of CommoditiesAll.
			if (commodityUpdate == null)
			{
				return;
			}

			if (commodityUpdate.Type == CommodityType.Unknown)
			{
				// A rare without an original name has no key, so it is dropped.
				if (string.IsNullOrEmpty(commodityUpdate.OriginalName))
				{
					return;
				}
				if (Rares == null)
				{
					Rares = new Dictionary<string, Commodity>();
				}

				// An existing rare is updated through Copy only when the update is newer; a rare
				// not seen before is stored as the given object.
				if (Rares.TryGetValue(commodityUpdate.OriginalName, out currentCommodity))
				{
					if (currentCommodity.LastKnownGood < commodityUpdate.LastKnownGood)
					{
						currentCommodity.Copy(commodityUpdate);
					}
				}
				else
				{
					Rares.Add(commodityUpdate.OriginalName, commodityUpdate);
				}
			}
			else if (myCommodities[(int)commodityUpdate.Type] == null)
			{
				// An empty slot takes the update whatever its timestamp.
				myCommodities[(int)commodityUpdate.Type] = commodityUpdate;
				if (commodityUpdate.ForSale)
				{
					CommoditiesForSale[(int)commodityUpdate.Type] = commodityUpdate;
				}
				if (commodityUpdate.WillPurchase)
				{
					CommoditiesWillPurchase[(int)commodityUpdate.Type] = commodityUpdate;
				}
			}
			else if (myCommodities[(int)commodityUpdate.Type].LastKnownGood < commodityUpdate.LastKnownGood)
			{
				// A newer update replaces the object in the slot; an equal or older update is
				// ignored.
				myCommodities[(int)commodityUpdate.Type] = commodityUpdate;
				if (commodityUpdate.ForSale)
				{
					CommoditiesForSale[(int)commodityUpdate.Type] = commodityUpdate;
				}
				if (commodityUpdate.WillPurchase)
				{
					CommoditiesWillPurchase[(int)commodityUpdate.Type] = commodityUpdate;
				}
			}
		}

		public static string UnescapeSingleQuotes(string str)
		{
			return StarSystem.UnescapeSingleQuotes(str);
		}

		public static string ScrubNames(string name)
		{
			return StarSystem.ScrubNames(name);
		}
	}
}
