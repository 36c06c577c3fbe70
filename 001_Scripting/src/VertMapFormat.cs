using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Utility class for reading and writing a trivial vert map file format
/// </summary>
public static class VertMapFormat
{
    // Read a vert map from binary reader and return its contents
    // in a list
    public static List<int>[] Read(BinaryReader reader)
    {
        int n = reader.ReadInt32();
        List<int>[] map = new List<int>[n];
        for (int i = 0; i < map.Length; i++)
        {
            int count = reader.ReadByte();
            List<int> vertList = new List<int>(count);
            for (int iv = 0; iv < count; iv++)
            {
                vertList.Add(reader.ReadInt32());
            }
            map[i] = vertList;
        }

        return map;
    }

    // parse a vert map from in memory bytes
    public static List<int>[] Read(byte[] bytes)
    {
        List<int>[] map = null;
        using (var stream = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                map = Read(reader);
            }
        }

        return map;
    }

    // read a vert map from disk
    public static List<int>[] Read(string file)
    {
        List<int>[] map = null;
        using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open)))
        {
            map = Read(reader);
        }

        return map;
    }

    // write a vert map to binary writer
    public static void Write(BinaryWriter writer, List<int>[] map)
    {
        writer.Write(map.Length);
        for (int i = 0; i < map.Length; i++)
        {
            var vertList = map[i];
            writer.Write((byte)vertList.Count);
            for (int iv = 0; iv < vertList.Count; iv++)
            {
                var mapVert = vertList[iv];
                writer.Write(mapVert);
            }
        }
    }

    // write a vert map to disk
    public static void Write(string file, List<int>[] map)
    {
        using (BinaryWriter writer = new BinaryWriter(File.Open(file, FileMode.OpenOrCreate)))
        {
            Write(writer, map);
        }
    }
}
