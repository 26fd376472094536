/*
 * Receives commodity market messages from a NetMQ subscriber socket, inflates each frame, parses
 * its JSON into CommodityUpdate objects, and also reads and writes those messages as files with
 * one JSON message per line. A thread started by StartThread connects when the socket is null and
 * polls for frames. It adds parsed updates to a shared list and exception texts to a shared
 * message list, and callers drain both through CopyUpdates and CopyErrors under the same locks.
 * When no data has come for ten seconds and the last connection is more than five minutes old, the
 * thread reconnects. StopThread sets an exit flag, then aborts and joins the thread and
 * disconnects if the thread is still running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using System.Threading;
using GaldaVan.Elite;
using NetMQ;
using NetMQ.Sockets;

namespace GaldaVan.EDDN
{
    public class Connection
    {
        /// <summary>
        /// Used as the address when the application settings have no EddnRelayUrl entry.
        /// </summary>
        public const string EddnRelayUrl = "tcp://eddn-relay.elite-markets.net:9500";
        public const string FirehoseUrl = "tcp://firehose.elite-market-data.net:9050";

        /// <summary>
        /// Created by Connect and disposed and set to null by Disconnect; EddnThread treats null as
        /// the cue to connect.
        /// </summary>
        SubscriberSocket myEddnSocket;
        /// <summary>
        /// Written by StopThread on the caller's thread and read by the loop in EddnThread between
        /// polls.
        /// </summary>
        bool bShouldExit;
        Thread myThread;
        /// <summary>
        /// Local times. When the thread starts, Connect sets this to now while myLastData is still
        /// MinValue, so the ten-second idle test is true at once but no reconnect happens for five
        /// minutes.
        /// </summary>
        DateTime myLastConnection = DateTime.MinValue;
        DateTime myLastData = DateTime.MinValue;
        /// <summary>
        /// Holds exception texts and notices until CopyErrors drains them. Code that locks guards
        /// this list by locking the list object itself.
        /// </summary>
        List<string> myMessages = new List<string>();
        JavaScriptSerializer myJss = new JavaScriptSerializer();
        /// <summary>
        /// Filled by the receiving thread and drained by CopyUpdates, with each guarding it by
        /// locking the list object.
        /// </summary>
        List<CommodityUpdate> myCommodityUpdates = new List<CommodityUpdate>();

        public Connection()
        {
        }

        ~Connection()
        {
            // Finalizers run in no guaranteed order, so the socket may already have been finalized
            // by this point.
            Disconnect();
        }

        /// <summary>
        /// Copying and clearing happen inside one lock, so a message added at the same time by the
        /// thread lands in this batch or the next, never in both or neither.
        /// </summary>
        public void CopyErrors(List<string> errors)
        {
            lock (myMessages)
            {
                errors.AddRange(myMessages);
                myMessages.Clear();
            }
        }

        void myEddnSocket_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
        }

        /// <summary>
        /// Builds a new subscriber with TCP keepalive (30 s idle, then probes every 10 s), connects
        /// to the configured address and subscribes with an empty prefix, which matches every
        /// message. The field is overwritten without disposing an earlier socket, so the reconnect
        /// paths call Disconnect first. Failures are recorded in myMessages and not thrown.
        /// </summary>
        public void Connect()
        {
            try
            {
                myEddnSocket = new SubscriberSocket();
                myEddnSocket.Options.TcpKeepalive = true;
                myEddnSocket.Options.TcpKeepaliveIdle = TimeSpan.FromSeconds(30);
                myEddnSocket.Options.TcpKeepaliveInterval = TimeSpan.FromSeconds(10);
                myEddnSocket.ReceiveReady += myEddnSocket_ReceiveReady;
                myEddnSocket.Connect(ConfigurationManager.AppSettings["EddnRelayUrl"] ?? EddnRelayUrl);
                myEddnSocket.Subscribe("");
                // Set only after a successful connect, so the five-minute reconnect throttle
                // counts from the last success.
                myLastConnection = DateTime.Now;
            }
            catch (Exception exception)
            {
                lock (myMessages)
                {
                    myMessages.Add(exception.ToString());
                }
            }
        }

        public void Disconnect()
        {
            if (myEddnSocket != null)
            {
                myEddnSocket.Unsubscribe("");
                myEddnSocket.Dispose();
                // Clearing the field makes repeat calls, including the finalizer's, do nothing,
                // and lets EddnThread connect again on its next pass.
                myEddnSocket = null;
            }
        }

        /// <summary>
        /// Reads the line-per-message files that SaveJson writes. FileShare.ReadWrite lets the file
        /// be opened while another writer still has it open. A line that fails to parse is recorded
        /// and skipped, and messages that ParseJson rejects with null are left out.
        /// </summary>
        public List<CommodityUpdate> LoadCachedUpdates(string path)
        {
            var rval = new List<CommodityUpdate>();
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs))
                {
                    while (sr.Peek() != -1)
                    {
                        var line = sr.ReadLine();

                        try
                        {
                            var update = ParseJson(line);
                            if (update != null)
                            {
                                rval.Add(update);
                            }
                        }
                        catch (Exception exception)
                        {
                            myMessages.Add(exception.ToString());
                        }
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Deserializes into nested dictionaries read through dynamic. It returns null for any
        /// schema other than the commodity one. Zero buy or sell prices become null, as do demand
        /// or stock values that arrive as empty strings. The raw text is kept in Tag so that
        /// SaveJson can write it back out unchanged.
        /// </summary>
        CommodityUpdate ParseJson(string json)
        {
            dynamic message = myJss.DeserializeObject(json);

            var uploader_id = (string)message["header"]["uploaderID"];
            var schemaRef = (string)message["$schemaRef"];
            if (schemaRef != "http://schemas.elite-markets.net/eddn/commodity/1")
            {
                return null;
            }
            var name = (string)message["message"]["itemName"];
            name = Commodity.ScrubName(name);
            var type = Commodity.TypeFromName(name);
            var buyPrice = message["message"]["buyPrice"] == 0
                ? (uint?) null
                : (uint?) message["message"]["buyPrice"];
            var sellPrice = message["message"]["sellPrice"] == 0
                ? (uint?) null
                : (uint?) message["message"]["sellPrice"];
            // Demand can arrive as an empty string instead of a number, and casting that string to
            // long would throw, so it is tested as text first.
            var demand = message["message"]["demand"].ToString() == ""
                ? (long?) null
                : (long?) message["message"]["demand"];
            var stationStock = message["message"]["stationStock"].ToString() == ""
                ? (long?) null
                : (long?) message["message"]["stationStock"];

            var star_system = GaldaVan.Elite.StarSystem.ScrubNames((string)message["message"]["systemName"]);
            var station = GaldaVan.Elite.Station.ScrubNames((string)message["message"]["stationName"]);
            var timestamp = (string)message["message"]["timestamp"];
            var software = (string)message["header"]["softwareName"];

            var timestampParsed = DateTimeParser.ParseDateTime(timestamp);

            // For messages from the software named here at version 1.84 or lower, the sender's
            // timestamp is moved onto the gateway's clock. The "v" is stripped so that, for
            // example, "v1.84" parses as 1.84 and takes this branch.
            if (software == "RegulatedNoise")
            {
                var softwareVersion = (string)message["header"]["softwareVersion"];
                var sv = new Version(softwareVersion.Replace("v", ""));
                var rn = new Version(1, 84);
                if (sv <= rn)
                {
                    var gwTimestamp = (string)message["header"]["gatewayTimestamp"];
                    var gwTimestampParsed = DateTimeParser.ParseDateTime(gwTimestamp);
                    // Convert to utc, black magic until we got better timezone data
                    var td = timestampParsed - gwTimestampParsed;
                    // The offset is rounded to a half hour on its size; the sign is put back below.
                    var size = td.Duration();
                    // The offset is rounded to whole or half hours: 5 h 47 m has minutes above 40
                    // and becomes 6 h 0 m, while 3 h 28 m falls between 21 and 40 and becomes 3 h
                    // 30 m.
                    int hours = size.Hours;
                    int minutes = 0;
                    if (size.Minutes <= 20)
                    {
                        minutes = 0;
                    }
                    else if (size.Minutes > 20 && size.Minutes <= 40)
                    {
                        minutes = 30;
                    }
                    else
                    {
                        minutes = 0;
                        hours++; //round up
                    }

                    var interval = new TimeSpan(hours, minutes, 0);
                    // TimeSpan is immutable, so Negate returns a new value.
                    if (td.Ticks < 0L)
                    {
                        interval = interval.Negate();
                    }

                    // Example: a timestamp of 18:00 with a gateway time of 12:55 gives td = 5:05,
                    // which rounds to 5:00, so the stored time becomes 13:00.
                    timestampParsed -= interval;
                }
            }
            var com = new Commodity(GuidParser.ParseUserId(uploader_id), type, buyPrice, sellPrice, demand, stationStock, timestampParsed)
            {Tag = json};

            return new CommodityUpdate(star_system, station, uploader_id, com);

        }

        /// <summary>
        /// Polls with a zero timeout, so it takes only the frames already queued and returns at
        /// once. It then applies the same ten-second and five-minute reconnect test as EddnThread.
        /// </summary>
        [Obsolete]
        public List<CommodityUpdate> ReceiveUpdates()
        {
            var rval = new List<CommodityUpdate>();
            try
            {
                if (myEddnSocket != null)
                {
                    while (myEddnSocket.Poll(TimeSpan.Zero))
                    {
                        try
                        {
                            var data = myEddnSocket.ReceiveFrameBytes();

                            using (var ms = new MemoryStream(data))
                            {
                                // DeflateStream decodes raw deflate data with no header, so the
                                // frame's first two bytes are stepped over before it starts
                                // reading.
                                ms.ReadByte(); // Ignore first bytes, no usefull info for us
                                ms.ReadByte();

                                using (var ds = new DeflateStream(ms, CompressionMode.Decompress))
                                {
                                    // Ten times the frame length is only a starting capacity, and
                                    // the stream grows as needed; the real size bound is enforced
                                    // by CopyDecompressed.
                                    using (var ms2 = new MemoryStream(data.Length * 10))
                                    {
                                        CopyDecompressed(ds, ms2);
                                        var bytes = ms2.ToArray();
                                        var text = Encoding.UTF8.GetString(bytes);
                                        var update = ParseJson(text);
                                        if (update != null)
                                        {
                                            rval.Add(update);
                                        }
                                    }
                                }
                            }
                            myLastData = DateTime.Now;
                        }
                        catch (Exception exception)
                        {
                            myMessages.Add(exception.ToString());
                        }
                    }
                }

                if (DateTime.Now - myLastData > new TimeSpan(0, 0, 10)) // no data for 10 seconds
                {
                    // socket is dead, try reconnection
                    if (DateTime.Now - myLastConnection > new TimeSpan(0, 5, 0)) // do not attempt to reconnect more often then 5 minutes
                    {
                        Disconnect();
                        Connect();
                        myMessages.Add("Reconnected to EDDN");
                    }
                }

                return rval;
            }
            catch (Exception exception)
            {
                myMessages.Add(exception.ToString());
                return rval;
            }
        }

        /// <summary>
        /// Copies in buffer-sized chunks and checks each chunk before writing it, so the
        /// destination never exceeds the limit. The exception it throws is caught by the caller's
        /// per-frame catch, which records it and moves on to the next frame.
        /// </summary>
        void CopyDecompressed(Stream source, Stream destination)
        {
            // A UTF-8 text longer than this cannot fit into MaxJsonLength characters
            long limit = (long)myJss.MaxJsonLength * 4;
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (destination.Length + read > limit)
                {
                    throw new InvalidDataException("Decompressed message exceeds the maximum JSON length.");
                }
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Splitting on the invalid characters and joining with "_" replaces each one, so a name
        /// containing "|" comes out with "_" in its place. File names are checked against the
        /// stricter list, which includes path separators, so a station name cannot create
        /// subfolders.
        /// </summary>
        static string ScrubPath(string directory, string filename)
        {
            directory = string.Join("_", directory.Split(Path.GetInvalidPathChars()));
            filename = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));

            return Path.Combine(directory, filename);
        }

        /// <summary>
        /// Appends each update's raw JSON as one line to
        /// directoryPath/yyyy-MM-dd/System.Station.yyyy-MM-dd.json, with the date taken from
        /// LastKnownGood. It returns the path of the last file written, or null when the list is
        /// null or empty.
        /// </summary>
        public string SaveJson(string directoryPath, List<CommodityUpdate> updates)
        {
            string path = null;

            if (updates != null &&
                updates.Count > 0)
            {
                foreach (var update in updates)
                {
                    string startDate = update.Commodity.LastKnownGood.ToString("yyyy-MM-dd");

                    var filename = string.Format("{0}.{1}.{2}.json", update.SystemName, update.StationName, startDate);

                    path = ScrubPath(Path.Combine(directoryPath, startDate), filename);

                    Directory.CreateDirectory(Path.Combine(directoryPath, startDate));
                    // Opening in append mode lets several updates for the same station and day
                    // build up in one file across calls.
                    using (var fs = new StreamWriter(path, true))
                    {
                        fs.WriteLine(update.Commodity.Tag);
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// A new Thread is a foreground thread by default, so the process keeps running until
        /// StopThread ends it or the loop exits.
        /// </summary>
        public void StartThread()
        {
            myThread = new Thread(() => {EddnThread();});
            myThread.Start();
        }

        /// <summary>
        /// The 200 ms pause gives the loop time to notice the flag, because each poll waits at most
        /// 100 ms. Abort and the Disconnect after it happen only if the thread is still alive. Any
        /// exception during the stop is swallowed.
        /// </summary>
        public void StopThread()
        {
            try
            {
                bShouldExit = true;
                Thread.Sleep(200);
                if (myThread != null &&
                    myThread.IsAlive)
                {
                    myThread.Abort();
                    // The aborted thread skips its own Disconnect.
                    myThread.Join();
                    Disconnect();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On each pass the thread connects if needed and drains every frame that arrives within
        /// 100 ms polls. It then runs the idle test: with no data for more than 10 s and the last
        /// connect more than 5 min ago, it reconnects. A pass with 12 s idle but only 3 min since
        /// connecting does nothing.
        /// </summary>
        void EddnThread()
        {
            try
            {
                while (!bShouldExit)
                {
                    if (myEddnSocket == null)
                    {
                        Connect();
                    }

                    while (myEddnSocket.Poll(TimeSpan.FromMilliseconds(100)))
                    {
                        try
                        {
                            var data = myEddnSocket.ReceiveFrameBytes();

                            using (var ms = new MemoryStream(data))
                            {
                                ms.ReadByte(); // Ignore first bytes, no usefull info for us
                                ms.ReadByte();

                                using (var ds = new DeflateStream(ms, CompressionMode.Decompress))
                                {
                                    using (var ms2 = new MemoryStream(data.Length*10))
                                    {
                                        CopyDecompressed(ds, ms2);
                                        var bytes = ms2.ToArray();
                                        var text = Encoding.UTF8.GetString(bytes);
                                        var update = ParseJson(text);
                                        if (update != null)
                                        {
                                            // The lock matches the one in CopyUpdates, so a caller
                                            // draining on another thread never sees a half-updated
                                            // list.
                                            lock (myCommodityUpdates)
                                            {
                                                myCommodityUpdates.Add(update);
                                            }
                                        }
                                    }
                                }
                            }
                            myLastData = DateTime.Now;
                        }
                        catch (Exception exception)
                        {
                            lock(myMessages)
                            {
                                myMessages.Add(exception.ToString());
                            }
                        }
                    }
                    if (DateTime.Now - myLastData > new TimeSpan(0, 0, 10)) // no data for 10 seconds
                    {
                        // socket is dead, try reconnection
                        if (DateTime.Now - myLastConnection > new TimeSpan(0, 5, 0)) // do not attempt to reconnect more often then 5 minutes
                        {
                            Disconnect();
                            Connect();
                            lock (myMessages)
                            {
                                myMessages.Add("Reconnected to EDDN");
                            }
                        }
                    }
                }
                // This is reached on the normal exit path, after the loop has seen bShouldExit.
                Disconnect();
            }
            catch (Exception exception)
            {
                lock (myMessages)
                {
                    myMessages.Add(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Moves all queued updates into the caller's list and empties the queue under a single
        /// lock, the same way CopyErrors handles messages.
        /// </summary>
        public void CopyUpdates(List<CommodityUpdate> updates)
        {
            lock (myCommodityUpdates)
            {
                updates.AddRange(myCommodityUpdates);
                myCommodityUpdates.Clear();
            }
        }
		
		void SendData()
		{
			// A TcpClient built with a host and port connects in its constructor, so a failed
			// lookup or a refused connection throws to the caller here.
			using (var client = new TcpClient("eddn-gateway.elite-markets.net", 8080))
			{
				client.Close();
			}
		}

		void Push()
		{
			var httpWebRequest = (HttpWebRequest) WebRequest.Create("http://eddn-gateway.elite-markets.net:8080");
			httpWebRequest.ContentType = "text/json";
			httpWebRequest.Method = "POST";

			// GetRequestStream opens the connection, and disposing the StreamWriter also closes
			// the request stream underneath it.
			using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
			{
				var jss = new JavaScriptSerializer();
				jss.Serialize(new{Foo = "Foo", Bar = "Baz"});
			}
		}
    }
}
