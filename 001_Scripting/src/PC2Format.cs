/*
 * Parses the binary pc2 point-cache format into a PC2Data. The byte-array and file overloads only
 * open a BinaryReader over their source and pass it to Read(BinaryReader), which reads the header
 * and then numSamples frames of numPoints xyz float triples.
 */
using UnityEngine;
using System;
using System.IO;

public class PC2Format
{
    // Read a pc2 file from binary reader and return a PC2Data instance containing the file contents
    public static PC2Data Read(BinaryReader reader)
    {
        // The first 12 bytes must be the characters POINTCACHE2 followed by a zero byte; anything
        // else is rejected before any header field is read.
        byte[] id = reader.ReadBytes(12);
        if (id[0] != 'P' ||
            id[1] != 'O' ||
            id[2] != 'I' ||
            id[3] != 'N' ||
            id[4] != 'T' ||
            id[5] != 'C' ||
            id[6] != 'A' ||
            id[7] != 'C' ||
            id[8] != 'H' ||
            id[9] != 'E' ||
            id[10] != '2' ||
            id[11] != '\0')
            throw new Exception("File is not a pc2 file: " + id);

        PC2Data data = new PC2Data();
        data.fileVersion = reader.ReadInt32();
        data.numPoints = reader.ReadInt32();
        data.startFrame = reader.ReadSingle();
        data.sampleRate = reader.ReadSingle();
        data.numSamples = reader.ReadInt32();

        for (int i = 0; i < data.numSamples; i++)
        {
            Vector3[] vertSample = new Vector3[data.numPoints];
            for (int j = 0; j < data.numPoints; j++)
            {
                // X is negated on read, so a stored point (1, 2, 3) becomes (-1, 2, 3).
                vertSample[j].x = -reader.ReadSingle();
                vertSample[j].y = reader.ReadSingle();
                vertSample[j].z = reader.ReadSingle();
            }

            data.samples.Add(vertSample);
        }

        return data;
    }

    // parse a pc2 file from in memory bytes
    public static PC2Data Read(byte[] bytes)
    {
        PC2Data data = null;
        using (var stream = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                data = PC2Format.Read(reader);
            }
        }

        return data;
    }

    // read a pc2 file from disk
    public static PC2Data Read(string file)
    {
        PC2Data data = null;
        // FileMode.Open throws if the file is missing; the using block closes the stream whether
        // parsing finishes or throws.
        using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open)))
        {
            data = PC2Format.Read(reader);
        }

        return data;
    }


}
