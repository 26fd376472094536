/*
 * Keeps star systems in a dictionary keyed by name and offers merging, lookup, sorted name lists,
 * spatial filtering and price summaries over them. Merge folds an incoming system into a stored
 * one of the same name, taking its coordinates only when newer and merging its stations through
 * Stations.Merge in every case. Cull and TradingSystems return new lists or collections that share
 * the stored StarSystem objects. FindOrGenerate creates a system without storing it, so that
 * system enters the collection only once it is passed to Merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVan.Elite
{
	public class StarSystems : IEnumerable<KeyValuePair<string, StarSystem>>
	{
		Dictionary<string, StarSystem> myStarSystems = new Dictionary<string, StarSystem>();

		public StarSystems() { }

		/// <summary>
		/// Systems are added with Dictionary.Add, so two systems with the same name make this
		/// constructor throw ArgumentException.
		/// </summary>
		public StarSystems(IEnumerable<StarSystem> systems)
		{
			foreach (var sys in systems)
			{
				myStarSystems.Add(sys.Name, sys);
			}
		}

		/// <summary>
		/// When the names match and the timestamps are equal, the current coordinates are kept.
		/// Stations are merged either way, because each station and commodity carries its own
		/// timestamp. A name not seen before stores the incoming object itself.
		/// </summary>
		public void Merge(StarSystem newSystem)
		{
			StarSystem currentSystem = null;

			if (myStarSystems.TryGetValue(newSystem.Name, out currentSystem))
			{
				if (currentSystem.LastKnownGood < newSystem.LastKnownGood)
				{
					currentSystem.Coordinates = newSystem.Coordinates;
					currentSystem.LastKnownGood = newSystem.LastKnownGood;
				}

				foreach (var station in newSystem.Stations.Values)
				{
					currentSystem.Stations.Merge(station);
				}
			}
			else
			{
				myStarSystems.Add(newSystem.Name, newSystem);
			}
		}

		public string[] Names
		{
			get 
			{
				// AsParallel combined with orderby still yields the keys in sorted order, using
				// the default culture-aware string comparison.
				return (from key in myStarSystems.Select(system => system.Key).AsParallel()
						orderby key
						select key).ToArray();
			}
		}

		public string[] NamesWithBlank
		{
			get 
			{
				List<string> temp = new List<string>();
				// Index 0 always holds the empty string, so the sorted names start at index 1.
				temp.Add("");
				temp.AddRange((from key in myStarSystems.Select(system => system.Key).AsParallel()
							   orderby key
							   select key).ToList());
				return temp.ToArray();
			}
		}

		public long Count
		{
			get
			{
				return myStarSystems.Count;
			}
		}

		public bool TryFindSystem(string name, out StarSystem system)
		{
			return myStarSystems.TryGetValue(name, out system);
		}

		/// <summary>
		/// Returns a new list that holds the stored system objects whose coordinates the sphere
		/// contains.
		/// </summary>
		public List<StarSystem> Cull(Geometry.Sphere sphere)
		{
			return (from system in myStarSystems
					where sphere.Contains(system.Value.Coordinates)
					select system.Value).ToList();
		}

		/// <summary>
		/// The static overloads filter a caller-supplied list instead of this collection.
		/// </summary>
		public static List<StarSystem> Cull(Geometry.Sphere sphere, List<StarSystem> systems)
		{
			return (from system in systems
					where sphere.Contains(system.Coordinates)
					select system).ToList();
		}

		public List<StarSystem> Cull(Geometry.Capsule capsule)
		{
			return (from system in myStarSystems
					where capsule.Contains(system.Value.Coordinates)
					select system.Value).ToList();
		}

		public static List<StarSystem> Cull(Geometry.Capsule capsule, List<StarSystem> systems)
		{
			return (from system in systems
					where capsule.Contains(system.Coordinates)
					select system).ToList();
		}

		public List<StarSystem> AllSystems()
		{
			return myStarSystems.Values.ToList();
		}

		/// <summary>
		/// Returns a one-element array for the given type, read from each station that trades it.
		/// </summary>
		public CommodityStatistic[] CalculateCommodityStatistics(IEnumerable<StarSystem> systems, CommodityType type)
		{
			// Reads only the systems passed in, never this collection, and always returns an array
			// of exactly one element.
			CommodityStatistic[] returnValue = new CommodityStatistic[1];
			var collapsedCommodities = from ss in systems.SelectMany(ss => ss.Stations)
									   let comm = ss.Value.GetCommodity(type)
									   where comm != null
									   select comm;
			double buyPriceSum = 0;
			uint? buyPriceHigh = null;
			long demandCount = 0;
			double sellPriceSum = 0;
			uint? sellPriceLow = null;
			long supplyCount = 0;

			// A station counts toward the buy figures only when its demand is positive and it has
			// a buy price. It counts toward the sell figures only with positive supply and a sell
			// price. For example, buy prices of 100 and 200 with demand give a BuyPriceAverage of
			// 150 and a BuyPriceHigh of 200.
			foreach (var c in collapsedCommodities)
			{
				if (c.Demand > 0 && c.BuyPrice.HasValue)
				{
					buyPriceSum += c.BuyPrice.Value;
					++demandCount;
					if (!buyPriceHigh.HasValue || c.BuyPrice > buyPriceHigh)
					{
						buyPriceHigh = c.BuyPrice;
					}
				}
				if (c.Supply > 0 && c.SellPrice.HasValue)
				{
					sellPriceSum += c.SellPrice.Value;
					++supplyCount;
					if (!sellPriceLow.HasValue || c.SellPrice < sellPriceLow)
					{
						sellPriceLow = c.SellPrice;
					}
				}
			}

			returnValue[0].Name = Commodity.CommodityNames[(int)type];
			// If no station qualifies, the average is NaN and the high or low stays null; both
			// standard deviations are always zero.
			returnValue[0].BuyPriceAverage = (demandCount == 0 ? double.NaN : buyPriceSum / demandCount);
			returnValue[0].BuyPriceHigh = buyPriceHigh;
			returnValue[0].BuyPriceStdDev = 0f;

			returnValue[0].SellPriceAverage = (supplyCount == 0 ? double.NaN : sellPriceSum / supplyCount);
			returnValue[0].SellPriceLow = sellPriceLow;
			returnValue[0].SellPriceStdDev = 0f;

			return returnValue;
		}

		public StarSystems TradingSystems
		{
			get
			{
				// Builds a new collection around the same system objects; the source keys are
				// already unique, so the constructor's Add cannot throw.
				StarSystems returnValue = new StarSystems(from system in myStarSystems.Values
														  where system.HasTradingStation
														  select system);
				return returnValue;
			}
		}

		public IEnumerator<KeyValuePair<string, StarSystem>> GetEnumerator()
		{
			return myStarSystems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return myStarSystems.GetEnumerator();
		}

		/// <summary>
		/// Returns the stored system when the name is known and ignores the other arguments.
		/// Otherwise it creates a system with a fresh Guid, using NaN coordinates when no position
		/// is given, and does not add it here.
		/// </summary>
		public StarSystem FindOrGenerate(string systemName, DateTime lastKnownGood, Geometry.Vector3? position = null, SystemSource source = SystemSource.Unknown)
		{
			StarSystem sys;
			if (!myStarSystems.TryGetValue(systemName, out sys))
			{
				if (!position.HasValue)
				{
					position = Geometry.Vector3.NaN;
				}

				sys = new StarSystem(Guid.NewGuid(), source, systemName, position.Value, lastKnownGood);
			}

			return sys;
		}
	}
}
