/*
 * Drives the EDDN connection both live and from a cache file. The live test binds a publisher on
 * the address that the connection reads from the test configuration. It sends a commodity message
 * through the relay's Publish, compressed as the connection expects, and polls CheckEddn until a
 * receipt line shows up. It then checks the log line, the per-day file and the sell price in the
 * analytics. The second test writes cache lines by hand and checks which are skipped, which become
 * errors and how timestamps are corrected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GaldaVan.EDDN;
using GaldaVan.Elite;
using GaldaVan.UX;
using NetMQ.Sockets;
using Xunit;

namespace GaldaVan.Tests
{
    public class EddnTests
    {
        /// <summary>
        /// Builds a raw message envelope. The gateway time is fixed at ten o'clock UTC, so local
        /// timestamps can be checked against it. The software argument closes the name's quotes and
        /// adds a softwareVersion field, and schema replaces the part of the schema URL after
        /// "eddn/".
        /// </summary>
        static string Message(string uploader, string item, string prices, string timestamp, string software = "Test\",\"softwareVersion\":\"1.0", string schema = "commodity/1")
        {
            return "{\"$schemaRef\":\"http://schemas.elite-markets.net/eddn/" + schema + "\",\"header\":{\"uploaderID\":\"" + uploader +
                "\",\"softwareName\":\"" + software + "\",\"gatewayTimestamp\":\"2026-12-13T10:00:00+00:00\"},\"message\":{\"systemName\":\"asellus primus\"," +
                "\"stationName\":\"Beagle 2 Landing\",\"itemName\":\"" + item + "\"," + prices + ",\"timestamp\":\"" + timestamp + "\"}}";
        }

        [Fact]
        public void RelayUpdatesReachTheLogTheCacheAndThePrices()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.LoadAll();
                // The relay address comes from this test assembly's App.config.
                analytics.ConnectEddn();
                var lines = new List<string>();
                using (var relay = new PublisherSocket())
                {
                    relay.Bind("tcp://127.0.0.1:9517");
                    string json = Message("EO777", "Gold", "\"buyPrice\":0,\"sellPrice\":10500,\"demand\":400,\"stationStock\":0", "2026-12-13T21:00:00+00:00");
                    // A publisher drops messages sent before a subscriber has joined, so the
                    // message is sent again every 100 ms until a line starting with "Received"
                    // comes back. The loop gives up after 100 tries, about ten seconds.
                    for (int i = 0; i < 100 && !lines.Any(line => line.StartsWith("Received")); ++i)
                    {
                        EddnRelay.Relay.Publish(relay, new StringReader(json));
                        Thread.Sleep(100);
                        lines.AddRange(analytics.CheckEddn());
                    }
                }
                analytics.DisconnectEddn();

                Assert.Contains("Received data for Beagle 2 Landing in Asellus Primus from EO777", lines);
                // Each received message is also logged under a folder for its day, in a file named
                // by system, station and day.
                Assert.True(File.Exists(Path.Combine(folder.Eddn, "2026-12-13", "Asellus Primus.Beagle 2 Landing.2026-12-13.json")));
                // The 10500 sell price from the message replaces Gold's price at that station,
                // which LocateCommodity then reports.
                Assert.Equal(10500u, analytics.LocateCommodity(CommodityType.Gold, false, true).Single(t => t.DestinationStation.Name == "Beagle 2 Landing").DestinationCommodity.SellPrice);
            }
        }

        [Fact]
        public void ParseJsonSkipsOtherSchemasReadsUnknownsAsNullAndCorrectsOldRegulatedNoise()
        {
            using (var folder = new TestFolder(false))
            {
                string cache = Path.Combine(folder.Eddn, "cache.json");
                // Six lines: one of another schema, a Gold price with empty demand and stock, an
                // unreadable line, and three Tea updates from old and newer uploader versions.
                File.WriteAllLines(cache, new[] {
                    Message("EO1", "Gold", "\"buyPrice\":1,\"sellPrice\":1,\"demand\":1,\"stationStock\":1", "2026-12-13T10:00:00", schema: "shipyard/1"),
                    Message("EO1", "Gold", "\"buyPrice\":0,\"sellPrice\":9800,\"demand\":\"\",\"stationStock\":\"\"", "2026-12-13T10:00:00+00:00"),
                    "not json",
                    Message("EO1", "Tea", "\"buyPrice\":1600,\"sellPrice\":1500,\"demand\":0,\"stationStock\":70", "2026-12-13T12:00:00", "RegulatedNoise\",\"softwareVersion\":\"v1.84"),
                    Message("EO1", "Tea", "\"buyPrice\":1600,\"sellPrice\":1500,\"demand\":0,\"stationStock\":70", "2026-12-13T12:00:00", "RegulatedNoise\",\"softwareVersion\":\"v1.85"),
                    Message("EO1", "Tea", "\"buyPrice\":1600,\"sellPrice\":1500,\"demand\":0,\"stationStock\":70", "2026-12-13T04:30:00", "RegulatedNoise\",\"softwareVersion\":\"v1.84"),
                });
                var connection = new Connection();
                List<CommodityUpdate> updates = connection.LoadCachedUpdates(cache);
                var errors = new List<string>();
                connection.CopyErrors(errors);

                // Only the unreadable line is reported, so the shipyard message is skipped without
                // an error.
                Assert.Single(errors);
                // The shipyard line and the unreadable line drop out, which leaves four of the
                // six.
                Assert.Equal(4, updates.Count);
                Commodity gold = updates[0].Commodity;
                // The lower-case system name comes back capitalised, the zero buy price and the
                // empty demand and stock become null, and the sell price stays 9800.
                Assert.Equal(new object[] { "Asellus Primus", "EO1", CommodityType.Gold, null, 9800u, null, null },
                    new object[] { updates[0].SystemName, updates[0].Id, gold.Type, gold.BuyPrice, gold.SellPrice, gold.Demand, gold.Supply });
                // Version 1.84 and older sent local times: the gateway's time shows the offset.
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), updates[1].Commodity.LastKnownGood.ToUniversalTime());
                // From version 1.85 on, the timestamp is taken as sent, so 12:00 stays 12:00 UTC
                // even though it differs from the gateway time.
                Assert.Equal(new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc), updates[2].Commodity.LastKnownGood.ToUniversalTime());
                // A clock behind the gateway by five and a half hours.
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), updates[3].Commodity.LastKnownGood.ToUniversalTime());
                // A demand of 0 stays 0 and does not become null, unlike an empty string.
                Assert.Equal(0L, updates[1].Commodity.Demand);
            }
        }
    }
}
