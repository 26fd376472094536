// Stand-in for the EDDN relay, for trying the live feed on this machine. It binds a NetMQ
// PublisherSocket on the address it is given (default tcp://127.0.0.1:9500) and publishes each
// JSON message it reads, one per line, from a file or from standard input, compressed as a zlib
// stream the way GaldaVan.EDDN.Connection reads it.
//
//   mono bin/EddnRelay.exe [address] [file]
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace EddnRelay
{
    public static class Relay
    {
        /// <summary>
        /// A zlib stream: the two header bytes, the deflate data, then the Adler-32 checksum.
        /// </summary>
        public static byte[] Compress(string json)
        {
            byte[] text = Encoding.UTF8.GetBytes(json);
            using (var ms = new MemoryStream())
            {
                ms.WriteByte(0x78);
                ms.WriteByte(0x9C);
                using (var ds = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    ds.Write(text, 0, text.Length);
                }
                uint a = 1, b = 0;
                foreach (byte t in text)
                {
                    a = (a + t) % 65521;
                    b = (b + a) % 65521;
                }
                uint checksum = (b << 16) | a;
                ms.Write(new byte[] { (byte)(checksum >> 24), (byte)(checksum >> 16), (byte)(checksum >> 8), (byte)checksum }, 0, 4);
                return ms.ToArray();
            }
        }

        public static void Publish(PublisherSocket socket, TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    socket.SendFrame(Compress(line));
                }
            }
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "tcp://127.0.0.1:9500";
            using (var socket = new PublisherSocket())
            {
                socket.Bind(address);
                Console.Error.WriteLine("Publishing on {0}", address);
                // Subscribers retrying their connection need a moment to join before the first
                // message, and the last one a moment to leave before the socket closes.
                Thread.Sleep(1000);
                using (TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In)
                {
                    Publish(socket, input);
                }
                Thread.Sleep(1000);
            }
            NetMQConfig.Cleanup(false);
        }
    }
}
