/*
 * Pairs a commodity bought at a source station with the same trade's sell side at a destination,
 * optionally linked to a trade back. Profit is the destination sell price minus the source buy
 * price.
 */
using GaldaVan.Elite;

namespace GaldaVan.UX
{
	public class Trade
	{
		public StarSystem SourceSystem;
		public Station SourceStation;
		public Commodity SourceCommodity;
		public StarSystem DestinationSystem;
		public Station DestinationStation;
		public Commodity DestinationCommodity;
		/// <summary>
		/// Stays null unless the seven-argument constructor is used.
		/// </summary>
		public Trade ReturnTrip;
		public Trade(StarSystem ss, Station sa, Commodity sc, StarSystem ds, Station da, Commodity dc)
		{
			SourceSystem = ss;
			SourceStation = sa;
			SourceCommodity = sc;
			DestinationSystem = ds;
			DestinationStation = da;
			DestinationCommodity = dc;
		}
		public Trade(StarSystem ss, Station sa, Commodity sc, StarSystem ds, Station da, Commodity dc, Trade returnTrip)
		{
			SourceSystem = ss;
			SourceStation = sa;
			SourceCommodity = sc;
			DestinationSystem = ds;
			DestinationStation = da;
			DestinationCommodity = dc;
			ReturnTrip = returnTrip;
		}
		public decimal Profit
		{
			get
			{
				// For example, a sell price of 120 and a buy price of 100 give 20. The result is
				// negative when buying costs more.
				return DestinationCommodity.SellPrice.Value - SourceCommodity.BuyPrice.Value;
			}
		}
	}
}
