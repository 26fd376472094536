/*
 * Checks that the data store writes every star system, station and commodity field and reads all
 * of them back unchanged. Dump turns each store into sorted lines of every kept field, so two
 * stores can be compared line by line. The test saves the loaded sample data, reloads it, saves
 * again and then clears the extra store files, so the steps must run in this order.
 */
using System.IO;
using System.Linq;
using GaldaVan.Elite;
using GaldaVan.UX;
using Xunit;

namespace GaldaVan.Tests
{
    public class DataStoreTests
    {
        /// <summary>
        /// Every field the store keeps, system by system, station by station, commodity by commodity.
        /// </summary>
        static string[] Dump(StarSystems systems)
        {
            // Builds one line per commodity of each station, so a station with no commodities and
            // no rares adds no line. Rares count only when HasRares is set, and sorting makes the
            // result independent of dictionary order.
            return (from kvp in systems
                    let sys = kvp.Value
                    from sta in sys.Stations.Values
                    from c in sta.CommoditiesNonNull.Concat(sta.HasRares ? sta.Rares.Values.ToArray() : new Commodity[0])
                    select string.Join("|", sys.SystemGuid, sys.Source, sys.Name, sys.Coordinates.X, sys.Coordinates.Y, sys.Coordinates.Z, sys.LastKnownGood,
                        sta.StationGuid, sta.RelayGuid, sta.UploaderGuid, sta.Name, sta.LastKnownGood, sta.DistanceFromStar_Ls, sta.HasLargePad, sta.HasBlackMarket,
                        c.UserGuid, c.Type, c.OriginalName, c.BuyPrice, c.SellPrice, c.Demand, c.Supply, c.LastKnownGood, c.MinimumProduction, c.MaximumProduction))
                   .OrderBy(line => line).ToArray();
        }

        [Fact]
        public void SaveAndLoadGiveBackTheSameDataAndKeepOneSecondaryStore()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.LoadAll();
                var store = new DataStore.DataStore(folder.Root);
                // The folder starts with no store, so this checks that nothing is found before the
                // first save.
                Assert.False(store.DataStoreExist());
                store.SaveData(analytics.StarSystems, true);
                Assert.True(store.DataStoreExist());

                StarSystems loaded = store.LoadData();
                Assert.Equal(3, loaded.Count);
                // The fixture loads three systems, and every one of their fields must come back
                // the same.
                Assert.Equal(Dump(analytics.StarSystems), Dump(loaded));
                Station azeban = loaded.AllSystems().SelectMany(s => s.Stations.Values).Single(s => s.Name == "Azeban City");
                // After a load, the lookup by type and the array indexed by the type's number must
                // hold the same instance, and each station must point back to its system.
                Assert.Same(azeban.GetCommodity(CommodityType.Gold), azeban.CommoditiesForSale[(int)CommodityType.Gold]);
                Assert.Equal("Eranin", azeban.StarSystem.Name);

                store.SaveData(loaded, true);
                // Saving over an existing store leaves a second .qaa file beside the main one.
                Assert.Equal(2, Directory.GetFiles(folder.Root, "*.qaa").Length);
                store.DeleteSecondaryQaaFiles();
                Assert.Equal(new[] { "GaldaVan.qaa" }, Directory.GetFiles(folder.Root, "*.qaa").Select(Path.GetFileName));
            }
        }
    }
}
