/*
 * Chooses which columns a trade table shows and turns trades into matching rows of text.
 * ColumnsSelection holds an outbound ColumnsTrade and an optional return ColumnsTrade, and each
 * ColumnsTrade holds a buy-side and a sell-side ColumnsCommodity. Headers and rows are built by
 * walking the same flags in the same order. Each row therefore lines up with ColumnHeaders, as
 * long as no flag changes between the two calls.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVan.Elite;

namespace GaldaVan.UX
{
   /// <summary>
   /// Columns for one side of a trade: BuyingOrSelling true picks the source station with its buy
   /// price and supply, false picks the destination station with its sell price and demand.
   /// </summary>
   public class ColumnsCommodity
   {
      public bool BuyingOrSelling = true;
      public bool System = true; // BS: System name
      public bool Station = true; // BS: Station name
      public bool Distance = true; // BS: Distance from star
      public bool HasLargePad = true; // BS: Has large pad
      public bool Commodity = true; // BS: Commodity name
      public bool Price = true; // BS: Commodity price
      public bool SupplyDemand = true; // BS: Available supply or demand
      public bool InfoAge = true; // BS: Information age at closest station

      public ColumnsCommodity(bool buying, bool returnTrade)
      {
         BuyingOrSelling = buying;
         // On a return leg the sell side drops system, station, distance and commodity while the
         // buy side keeps them; with returnTrade false both sides show them. HasLargePad is not
         // set here and keeps its initial true.
         System = buying || !returnTrade;
         Station = buying || !returnTrade;
         Distance = buying || !returnTrade;
         Commodity = buying || !returnTrade;
         Price = true;
         SupplyDemand = true;
         InfoAge = true;
      }

      public List<string> ColumnHeaders()
      {
         List<string> headers = new List<string>();
         if (System)
            headers.Add(string.Format("{0} System", BuyingOrSelling ? "Buy" : "Sell"));
         if (Station)
            headers.Add(string.Format("{0} Station", BuyingOrSelling ? "Buy" : "Sell"));
         if (Distance)
            headers.Add(string.Format("{0} Distance (Ls)", BuyingOrSelling ? "Buy" : "Sell"));
         if (HasLargePad)
            headers.Add(string.Format("{0} Has Large Pad", BuyingOrSelling ? "Buy" : "Sell"));
         if (Commodity)
            headers.Add(string.Format("{0} Commodity", BuyingOrSelling ? "Buy" : "Sell"));
         if (Price)
            headers.Add(string.Format("{0} Price", BuyingOrSelling ? "Buy" : "Sell"));
         if (SupplyDemand)
            headers.Add(string.Format("{0}", BuyingOrSelling ? "Buy Supply" : "Sell Demand"));
         if (InfoAge)
            headers.Add(string.Format("{0} Info Age", BuyingOrSelling ? "Buy" : "Sell"));
         return headers;
      }

      /// <summary>
      /// A null trade yields an empty string for each enabled column, which keeps the row as wide
      /// as the headers.
      /// </summary>
      public List<string> TradeRow(Trade trade, uint? tonnage, uint? fundsLimit)
      {
         List<string> row = new List<string>();
         if (System)
            row.Add((trade != null) ? (BuyingOrSelling ? trade.SourceSystem.Name : trade.DestinationSystem.Name) : "");
         if (Station)
            row.Add((trade != null) ? (BuyingOrSelling ? trade.SourceStation.Name : trade.DestinationStation.Name) : "");
         if (Distance)
         {
            if (trade != null)
            {
               float? distance = BuyingOrSelling ? trade.SourceStation.DistanceFromStar_Ls : trade.DestinationStation.DistanceFromStar_Ls;
               // Rounded to whole light seconds, so 1234.6 shows as 1235; an unknown distance
               // gives an empty cell.
               row.Add(distance.HasValue ? distance.Value.ToString("F0") : "");
            }
            else
               row.Add("");
         }
         if (HasLargePad)
         {
            if (trade != null)
            {
               bool? hasLargePad = BuyingOrSelling ? trade.SourceStation.HasLargePad : trade.DestinationStation.HasLargePad;
               // An unknown pad size becomes an empty cell through ToYesNoString.
               row.Add(hasLargePad.ToYesNoString());
            }
            else
               row.Add("");
         }
         if (Commodity)
            row.Add((trade != null) ? (BuyingOrSelling ? trade.SourceCommodity.TypeName : trade.DestinationCommodity.TypeName) : "");
         if (Price)
            row.Add((trade != null) ? (BuyingOrSelling ? trade.SourceCommodity.BuyPrice.ToString() : trade.DestinationCommodity.SellPrice.ToString()) : "");
         if (SupplyDemand)
            row.Add((trade != null) ? (BuyingOrSelling ? trade.SourceCommodity.Supply.ToString() : trade.DestinationCommodity.Demand.ToString()) : "");
         if (InfoAge)
         {
            if (trade != null)
            {
               // The age comes from this side's own commodity record, so the buy and sell cells
               // can differ.
               InfoAge age = new InfoAge(BuyingOrSelling ? trade.SourceCommodity.LastKnownGood : trade.DestinationCommodity.LastKnownGood);
               row.Add(age.ToString());
            }
            else
               row.Add("");
         }
         return row;
      }
   }

   public class ColumnsTrade
   {
      public bool TradeDistance;
      public ColumnsCommodity Buy;
      public ColumnsCommodity Sell;
      public bool ProfitPerTon;
      public bool Profit;

      /// <summary>
      /// The jump distance column appears only on the outbound leg; a return leg shows its buy side
      /// in full and its sell side reduced.
      /// </summary>
      public ColumnsTrade(bool returnTrade)
      {
         TradeDistance = !returnTrade;
         Buy = new ColumnsCommodity(true, returnTrade);
         Sell = new ColumnsCommodity(false, returnTrade);
         ProfitPerTon = true;
         Profit = true;
      }

      /// <summary>
      /// The order here must match TradeRow: trade distance, buy columns, sell columns, per-ton
      /// profit, then profit.
      /// </summary>
      public List<string> ColumnHeaders()
      {
         List<string> headers = new List<string>();
         if (TradeDistance)
            headers.Add("Distance (Ly)");
         headers.AddRange(Buy.ColumnHeaders());
         headers.AddRange(Sell.ColumnHeaders());
         if (ProfitPerTon)
            headers.Add("CR / ton");
         if (Profit)
            headers.Add("Profit");
         return headers;
      }

      public List<string> TradeRow(Trade trade, uint? tonnage, uint? fundsLimit)
      {
         List<string> row = new List<string>();
         // Straight-line distance between the two systems' coordinates, shown to two decimals, so
         // 12.3456 becomes "12.35"; unlike the other cells this one has no null branch for trade.
         if (TradeDistance)
            row.Add((trade.SourceSystem.Coordinates - trade.DestinationSystem.Coordinates).Length().ToString("F2"));
         row.AddRange(Buy.TradeRow(trade, tonnage, fundsLimit));
         row.AddRange(Sell.TradeRow(trade, tonnage, fundsLimit));
         if (ProfitPerTon)
         {
            // Profit with no tonnage or funds limit, shown under the per-ton header; the next
            // column passes the caller's limits to get the total.
            if (trade != null)
               row.Add(trade.Profit(null, null).ToString());
            else
               row.Add("");
         }
         if (Profit)
         {
            if (trade != null)
               row.Add(trade.Profit(tonnage, fundsLimit).ToString());
            else
               row.Add("");
         }
         return row;
      }
   }

   /// <summary>
   /// Top-level choice for a whole table row: the outbound trade, an optional return trade, and
   /// combined totals when a return trip is shown.
   /// </summary>
   public class ColumnsSelection
   {
      public ColumnsTrade Trade;
      public ColumnsTrade ReturnTrade; // If [null], do not show return trade
      public bool TotalProfitPerTon;
      public bool TotalProfit;

      /// <summary>
      /// The two total columns exist only together with the return-trade columns.
      /// </summary>
      public ColumnsSelection(bool returnTrip)
      {
         Trade = new ColumnsTrade(false);
         ReturnTrade = (returnTrip) ? new ColumnsTrade(true) : null;
         TotalProfitPerTon = returnTrip;
         TotalProfit = returnTrip;
      }

      public List<string> ColumnHeaders()
      {
         List<string> headers = new List<string>();
         headers.AddRange(Trade.ColumnHeaders());
         if (ReturnTrade != null)
            headers.AddRange(ReturnTrade.ColumnHeaders());
         if (TotalProfitPerTon)
            headers.Add("Total CR / ton");
         if (TotalProfit)
            headers.Add("Total Profit");
         return headers;
      }

      public List<string> TradeRow(Trade trade, uint? tonnage, uint? fundsLimit)
      {
         List<string> row = new List<string>();
         row.AddRange(Trade.TradeRow(trade, tonnage, fundsLimit));
         if (ReturnTrade != null)
            row.AddRange(ReturnTrade.TradeRow(trade.ReturnTrip, tonnage, fundsLimit));
         // Totals combine both legs through ProfitWithReturn, first per ton with no limits, then
         // with the caller's tonnage and funds limit.
         if (TotalProfitPerTon)
            row.Add(trade.ProfitWithReturn(null, null).ToString());
         if (TotalProfit)
            row.Add(trade.ProfitWithReturn(tonnage, fundsLimit).ToString());
         return row;
      }
   }

   public static class NullableBoolExtensions
   {
      /// <summary>
      /// Empty when the value is unknown, otherwise "Yes" or "No".
      /// </summary>
      public static string ToYesNoString(this bool? value)
      {
         return value.HasValue ? (value.Value ? "Yes" : "No") : "";
      }
   }
}
