/*
 * Holds one commodity's price summary: buy average and high, sell average and low.
 */
namespace GaldaVan.Elite
{
	public struct CommodityStatistic
	{
		public string Name;
		public double BuyPriceAverage;
		public uint? BuyPriceHigh;
		public float BuyPriceStdDev;
		public double SellPriceAverage;
		public uint? SellPriceLow;
		public float SellPriceStdDev;
	}
}
