/*
 * Holds a system's stations keyed by name and ties each stored station back to its owning
 * StarSystem. Merge combines an incoming station with the stored one of the same name. Station
 * attributes follow the newer snapshot, and the commodities are then reconciled one by one through
 * Station.UpdateCommodity.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace GaldaVan.Elite
{
	[DebuggerDisplay("(&{this}) {Count} stations")]
	public class Stations : IEnumerable<KeyValuePair<string, Station>>
	{
		StarSystem mySystem;

		public Stations(StarSystem system)
		{
			mySystem = system;
		}

		Dictionary<string, Station> myStations = new Dictionary<string, Station>();
		public bool TryGetValue(string name, out Station station)
		{
			return myStations.TryGetValue(name, out station);
		}

		public Dictionary<string, Station>.ValueCollection Values
		{
			get
			{
				return myStations.Values;
			}
		}

		public int Count
		{
			get
			{
				return myStations.Count;
			}
		}

		public void Add(Station station)
		{
			// Sets the back-reference before storing; a duplicate name makes Dictionary.Add throw.
			station.StarSystem = mySystem;
			myStations.Add(station.Name, station);
		}

		public void Merge(Station newStation)
		{
			Station currentStation = null;

			if (myStations.TryGetValue(newStation.Name, out currentStation))
			{
				// update whole station
				if (currentStation.LastKnownGood < newStation.LastKnownGood)
				{
					// Only non-null values overwrite, so a newer snapshot that lacks, for example,
					// the pad size keeps the value already known.
					if (newStation.DistanceFromStar_Ls.HasValue)
					{
						currentStation.DistanceFromStar_Ls = newStation.DistanceFromStar_Ls;
					}
					if (newStation.HasBlackMarket.HasValue)
					{
						currentStation.HasBlackMarket = newStation.HasBlackMarket;
					}
					if (newStation.HasLargePad.HasValue)
					{
						currentStation.HasLargePad = newStation.HasLargePad;
					}

					currentStation.LastKnownGood = newStation.LastKnownGood;
				}
				else // update particular member
				{
					// From an older or equally old snapshot, a value is taken only where the
					// current one is still null.
					if (!currentStation.DistanceFromStar_Ls.HasValue && newStation.DistanceFromStar_Ls.HasValue)
					{
						currentStation.DistanceFromStar_Ls = newStation.DistanceFromStar_Ls.Value;
					}
					if (!currentStation.HasLargePad.HasValue && newStation.HasLargePad.HasValue)
					{
						currentStation.HasLargePad = newStation.HasLargePad.Value;
					}
					if (!currentStation.HasBlackMarket.HasValue && newStation.HasBlackMarket.HasValue)
					{
						currentStation.HasBlackMarket = newStation.HasBlackMarket.Value;
					}
				}

				// compile list from new station, pick appropriate items per commodity
				foreach (Commodity cargo in newStation.CommoditiesAll)
				{
					// Commodities are merged even when the station snapshot is older, because
					// UpdateCommodity compares each commodity's own LastKnownGood.
					currentStation.UpdateCommodity(cargo);
				}

				if (newStation.Rares != null)
				{
					foreach (Commodity rare in newStation.Rares.Values)
					{
						currentStation.UpdateCommodity(rare);
					}
				}
			}
			else
			{
				// A station not seen before is stored as the same object, now pointing at this
				// system.
				newStation.StarSystem = mySystem;
				myStations.Add(newStation.Name, newStation);
			}
		}

		public IEnumerator<KeyValuePair<string, Station>> GetEnumerator()
		{
			return myStations.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return myStations.GetEnumerator();
		}
	}
}
