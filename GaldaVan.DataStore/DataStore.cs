/*
 * Stores the whole star-system graph as one gzip-compressed binary stream and rebuilds it on load.
 * SaveData walks systems, then each system's stations, then each station's commodities, writing a
 * count before each list. LoadData reads the same fields in the same order, so these two methods
 * alone define the file layout and must change together. Optional values go through HasValue as a
 * flag followed by the value. A save can first rename the existing store to a tick-stamped name,
 * and DeleteSecondaryQaaFiles later removes those copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GaldaVan.Elite;
using GaldaVan.Geometry;

namespace GaldaVan.DataStore
{
  /// <summary>
  /// Keeps every star system, station and commodity in one compressed file (GaldaVan.qaa) so the
  /// next start does not have to read the source files again. An older store that a save replaces
  /// can be kept as a secondary .qaa file.
  /// </summary>
  public class DataStore
  {
    const string StoreFileName = "GaldaVan.qaa";

    string myFolder;

    public DataStore(string folder)
    {
      myFolder = folder;
    }

    string StorePath { get { return Path.Combine(myFolder, StoreFileName); } }

    public bool DataStoreExist()
    {
      return File.Exists(StorePath);
    }

    public void SaveData(StarSystems starSystems, bool keepSecondary)
    {
      // The old store is renamed, not copied, so File.Create below always starts a new file; with
      // keepSecondary false the old content is overwritten.
      if (keepSecondary && DataStoreExist())
      {
        // The tick count makes each kept name distinct and keeps the .qaa extension that
        // DeleteSecondaryQaaFiles matches.
        File.Move(StorePath, Path.Combine(myFolder, string.Format("GaldaVan.{0}.qaa", DateTime.Now.Ticks)));
      }

      // Disposing the writer and the GZipStream writes the final compressed block, so the file is
      // complete only after both using blocks end.
      using (var stream = new GZipStream(File.Create(StorePath), CompressionMode.Compress))
      using (var writer = new BinaryWriter(stream))
      {
        // Each list is preceded by its Int32 count, which tells LoadData how many entries to read
        // at that level.
        writer.Write((int)starSystems.Count);
        foreach (var kvpSystem in starSystems)
        {
          StarSystem system = kvpSystem.Value;
          writer.Write(system.SystemGuid.ToByteArray());
          writer.Write((byte)system.Source);
          writer.Write(system.Name);
          writer.Write(system.Coordinates.X);
          writer.Write(system.Coordinates.Y);
          writer.Write(system.Coordinates.Z);
          // ToBinary keeps the DateTimeKind with the ticks, so FromBinary restores local or UTC
          // times as they were.
          writer.Write(system.LastKnownGood.ToBinary());
          writer.Write(system.Stations.Count);
          foreach (Station station in system.Stations.Values)
          {
            writer.Write(station.StationGuid.ToByteArray());
            writer.Write(station.RelayGuid.ToByteArray());
            writer.Write(station.UploaderGuid.ToByteArray());
            writer.Write(station.Name);
            writer.Write(station.LastKnownGood.ToBinary());
            // Example: a distance of 120 Ls writes a true byte, then a 4-byte float; no distance
            // writes only a false byte.
            if (HasValue(writer, station.DistanceFromStar_Ls.HasValue)) writer.Write(station.DistanceFromStar_Ls.Value);
            if (HasValue(writer, station.HasLargePad.HasValue)) writer.Write(station.HasLargePad.Value);
            if (HasValue(writer, station.HasBlackMarket.HasValue)) writer.Write(station.HasBlackMarket.Value);

            // Rares are saved in the same list as ordinary commodities, so the file has no
            // separate rares section; on load every entry goes through UpdateCommodity.
            List<Commodity> commodities = station.CommoditiesNonNull.ToList();
            if (station.HasRares)
            {
              commodities.AddRange(station.Rares.Values);
            }
            writer.Write(commodities.Count);
            foreach (Commodity commodity in commodities)
            {
              writer.Write(commodity.UserGuid.ToByteArray());
              writer.Write((int)commodity.Type);
              if (HasValue(writer, commodity.OriginalName != null)) writer.Write(commodity.OriginalName);
              if (HasValue(writer, commodity.BuyPrice.HasValue)) writer.Write(commodity.BuyPrice.Value);
              if (HasValue(writer, commodity.SellPrice.HasValue)) writer.Write(commodity.SellPrice.Value);
              if (HasValue(writer, commodity.Demand.HasValue)) writer.Write(commodity.Demand.Value);
              if (HasValue(writer, commodity.Supply.HasValue)) writer.Write(commodity.Supply.Value);
              writer.Write(commodity.LastKnownGood.ToBinary());
              if (HasValue(writer, commodity.MinimumProduction.HasValue)) writer.Write(commodity.MinimumProduction.Value);
              if (HasValue(writer, commodity.MaximumProduction.HasValue)) writer.Write(commodity.MaximumProduction.Value);
            }
          }
        }
      }
    }

    public StarSystems LoadData()
    {
      var systems = new List<StarSystem>();
      // File.OpenRead throws FileNotFoundException when there is no store; DataStoreExist can
      // check beforehand.
      using (var stream = new GZipStream(File.OpenRead(StorePath), CompressionMode.Decompress))
      using (var reader = new BinaryReader(stream))
      {
        // There is no header or version field, so the file is read purely by position; any change
        // to SaveData's order misaligns every later field.
        int systemCount = reader.ReadInt32();
        for (int s = 0; s < systemCount; ++s)
        {
          Guid systemGuid = new Guid(reader.ReadBytes(16));
          SystemSource source = (SystemSource)reader.ReadByte();
          string systemName = reader.ReadString();
          Vector3 position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
          DateTime systemTime = DateTime.FromBinary(reader.ReadInt64());
          StarSystem system = new StarSystem(systemGuid, source, systemName, position, systemTime);

          int stationCount = reader.ReadInt32();
          for (int t = 0; t < stationCount; ++t)
          {
            Guid stationGuid = new Guid(reader.ReadBytes(16));
            Guid relayGuid = new Guid(reader.ReadBytes(16));
            Guid uploaderGuid = new Guid(reader.ReadBytes(16));
            string stationName = reader.ReadString();
            DateTime stationTime = DateTime.FromBinary(reader.ReadInt64());
            // Each optional field reads its flag first and then the value only if the flag is
            // true, mirroring HasValue.
            float? ls = reader.ReadBoolean() ? reader.ReadSingle() : (float?)null;
            bool? largePad = reader.ReadBoolean() ? reader.ReadBoolean() : (bool?)null;
            bool? blackMarket = reader.ReadBoolean() ? reader.ReadBoolean() : (bool?)null;
            Station station = new Station(stationGuid, stationName, stationTime, ls, largePad, blackMarket, relayGuid, uploaderGuid);
            system.Stations.Add(station);

            int commodityCount = reader.ReadInt32();
            for (int c = 0; c < commodityCount; ++c)
            {
              Guid userGuid = new Guid(reader.ReadBytes(16));
              // The type was written as an Int32 and is cast back without checks, so renumbering
              // CommodityType changes what stored values mean.
              CommodityType type = (CommodityType)reader.ReadInt32();
              string originalName = reader.ReadBoolean() ? reader.ReadString() : null;
              uint? buyPrice = reader.ReadBoolean() ? reader.ReadUInt32() : (uint?)null;
              uint? sellPrice = reader.ReadBoolean() ? reader.ReadUInt32() : (uint?)null;
              long? demand = reader.ReadBoolean() ? reader.ReadInt64() : (long?)null;
              long? supply = reader.ReadBoolean() ? reader.ReadInt64() : (long?)null;
              DateTime commodityTime = DateTime.FromBinary(reader.ReadInt64());
              int? minProduction = reader.ReadBoolean() ? reader.ReadInt32() : (int?)null;
              int? maxProduction = reader.ReadBoolean() ? reader.ReadInt32() : (int?)null;
              // The file holds the prices, demand and supply before the production range, but the
              // constructor takes the range first; only the argument names keep them aligned.
              station.UpdateCommodity(new Commodity(userGuid, type, originalName, minProduction, maxProduction, buyPrice, sellPrice, demand, supply, commodityTime));
            }
          }
          systems.Add(system);
        }
      }
      return new StarSystems(systems);
    }

    /// <summary>
    /// Removes the stores that earlier saves kept; the current store stays.
    /// </summary>
    public void DeleteSecondaryQaaFiles()
    {
      foreach (string file in Directory.GetFiles(myFolder, "*.qaa"))
      {
        // Files are compared by name only, so the current store is the single .qaa file kept in
        // this folder.
        if (Path.GetFileName(file) != StoreFileName)
        {
          File.Delete(file);
        }
      }
    }

    /// <summary>
    /// A nullable value is written as a flag, then the value when there is one.
    /// </summary>
    static bool HasValue(BinaryWriter writer, bool hasValue)
    {
      // The flag is written even when false, so the reader always finds one boolean for each
      // optional field.
      writer.Write(hasValue);
      return hasValue;
    }
  }
}
