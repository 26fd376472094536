/*
 * Computes, for each commodity type, the mean and sample standard deviation of prices across every
 * station in a set of star systems. It uses buy prices where the commodity is for sale and sell
 * prices where a station will purchase it. The indexers return null until CalculateAll has run,
 * and each call overwrites the slots it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVan.Elite;

namespace GaldaVan.UX
{
   public class CommodityStatistics
   {
      /// <summary>
      /// Indexed by the integer value of CommodityType, so the length is the largest enum value
      /// plus one; CalculateAll starts at 1, so slot 0 is never filled and stays null.
      /// </summary>
      private CommodityStatistic[] myStatistics = new CommodityStatistic[Enum.GetValues(typeof(CommodityType)).Cast<int>().Max() + 1];

      public CommodityStatistics()
      {
      }

      public void CalculateAll(StarSystems starSystems, double stdDevLimit)
      {
         List<StarSystem> systems = starSystems.AllSystems();
         List<Station> stations = systems.SelectMany(system => system.Stations.Values).ToList();
         int enumMax = Enum.GetValues(typeof(CommodityType)).Cast<int>().Max() + 1;
         for (int i = 1; i < enumMax; ++ i)
         {
            CommodityType type = (CommodityType)i;
            // Null entries are dropped, so only stations with an entry at this type's index count
            // towards the statistic.
            List<Commodity> forSale = stations.Select(station => station.CommoditiesForSale[i]).Where(comm => comm != null).ToList();
            List<Commodity> willPurchase = stations.Select(station => station.CommoditiesWillPurchase[i]).Where(comm => comm != null).ToList();
            myStatistics[i] = Calculate(forSale, willPurchase, type, stdDevLimit);
         }
      }

      private static CommodityStatistic Calculate(
         List<Commodity> forSale, 
         List<Commodity> willPurchase, 
         CommodityType type, 
         double stdDevLimit
      )
      {
         CommodityStatistic statistic = new CommodityStatistic
         {
            ForSale = CalculateForSale(forSale, type, stdDevLimit),
            WillPurchase = CalculateWillPurchase(willPurchase, type, stdDevLimit)
         };
         return statistic;
      }

      private static Statistic CalculateForSale(List<Commodity> commodities, CommodityType type, double stdDevLimit)
      {
         Statistic statistic = new Statistic();
         double sum = 0;
         double sumSqr = 0;
         foreach (Commodity commodity in commodities)
         {
            // Every listed commodity must carry a buy price, because reading Value of an empty
            // nullable throws.
            sum += commodity.BuyPrice.Value;
            sumSqr += commodity.BuyPrice.Value * commodity.BuyPrice.Value;
         }
         statistic.Average = sum / commodities.Count;
         // Sample standard deviation from running sums, dividing by n - 1. Prices 100, 110 and 120
         // give sum 330, sum of squares 36500, average 110, then (36500 - 3 × 12100) / 2 = 100 and
         // a deviation of 10. With no commodities the average is 0/0, which is NaN in double
         // arithmetic rather than an exception.
         statistic.StdDev = Math.Sqrt((sumSqr - commodities.Count * statistic.Average * statistic.Average) / (commodities.Count - 1));
         // Stored as a price amount, not a multiplier: a stdDevLimit of 2 with a deviation of 10
         // gives 20.
         statistic.StdDevLimit = stdDevLimit * statistic.StdDev;
         return statistic;
      }

      /// <summary>
      /// Same computation as CalculateForSale, but over the sell prices of stations that will
      /// purchase the commodity.
      /// </summary>
      private static Statistic CalculateWillPurchase(List<Commodity> commodities, CommodityType type, double stdDevLimit)
      {
         Statistic statistic = new Statistic();
         double sum = 0;
         double sumSqr = 0;
         foreach (Commodity commodity in commodities)
         {
            sum += commodity.SellPrice.Value;
            sumSqr += commodity.SellPrice.Value * commodity.SellPrice.Value;
         }
         statistic.Average = sum / commodities.Count;
         statistic.StdDev = Math.Sqrt((sumSqr - commodities.Count * statistic.Average * statistic.Average) / (commodities.Count - 1));
         statistic.StdDevLimit = stdDevLimit * statistic.StdDev;
         return statistic;
      }

      public CommodityStatistic this[int i]
      {
         get
         {
            return myStatistics[i];
         }
      }

      public CommodityStatistic this[CommodityType type]
      {
         get
         {
            return myStatistics[(int)type];
         }
      }
   }
}
