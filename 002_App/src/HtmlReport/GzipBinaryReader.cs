/*
 * Decompresses a buffer when it carries the gzip magic bytes. It then reads a header made of a
 * varint-length UTF-8 name and an Int32 version, and loads an offset list and an entry list whose
 * positions sit in the last eight bytes. After construction the shared cursor rests just past the
 * version. Callers continue with Seek and the Read methods, each of which advances the cursor by
 * the bytes it consumed.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace HtmlReport;

/// <summary>
/// Little-endian reader over a buffer that may be gzip-compressed.
/// The buffer starts with a name and a version and ends with two
/// positions: one of an offset list and one of an entry list.
/// </summary>
public sealed class GzipBinaryReader
{
    /// <summary>
    /// Holds the decompressed bytes; every read indexes into this array.
    /// </summary>
    private readonly byte[] _data;
    private int _position;
    private readonly List<uint> _offsets = new List<uint>();
    private readonly List<(string, string, long)> _entries = new List<(string, string, long)>();

    public GzipBinaryReader(byte[] data)
    {
        _data = Decompress(data);
        Name = ReadString((int)ReadVarLong());
        Version = ReadInt32();
        // Must run after the header reads, because the index lookup restores the cursor to the
        // position they leave behind.
        ReadIndex();
    }

    public string Name { get; }

    public int Version { get; }

    public int OffsetCount => _offsets.Count;

    public IReadOnlyList<(string, string, long)> Entries => _entries;

    /// <summary>Decompress gzip data; other data is returned unchanged.</summary>
    public static byte[] Decompress(byte[] data)
    {
        // Only buffers beginning with the gzip magic 0x1F 0x8B are inflated; shorter or other
        // input is returned as the same array.
        if (data.Length < 2 || data[0] != 0x1F || data[1] != 0x8B)
            return data;

        using var input = new MemoryStream(data);
        using var gzip = new GZipStream(input, CompressionMode.Decompress);
        using var output = new MemoryStream();
        gzip.CopyTo(output);
        return output.ToArray();
    }

    private void ReadIndex()
    {
        // Remembered so the cursor can return to the header end once the trailer and both lists
        // are read.
        int start = _position;

        Seek(_data.Length - 8);
        uint offsetsPosition = ReadUInt32();
        uint entriesPosition = ReadUInt32();

        // Positions are stored as UInt32 and cast to int for Seek.
        Seek((int)offsetsPosition);
        long offsetCount = ReadVarLong();
        for (long i = 0; i < offsetCount; i++)
            _offsets.Add(ReadUInt32());

        Seek((int)entriesPosition);
        long entryCount = ReadVarLong();
        for (long i = 0; i < entryCount; i++)
        {
            string first = ReadString((int)ReadVarLong());
            string second = ReadString((int)ReadVarLong());
            long value = ReadVarLong();
            _entries.Add((first, second, value));
        }

        Seek(start);
    }

    public void Seek(int position)
    {
        _position = position;
    }

    public byte ReadByte()
    {
        return _data[_position++];
    }

    public ushort ReadUInt16()
    {
        ushort value = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_position));
        _position += 2;
        return value;
    }

    public uint ReadUInt32()
    {
        uint value = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(_position));
        _position += 4;
        return value;
    }

    public int ReadInt32()
    {
        int value = BinaryPrimitives.ReadInt32LittleEndian(_data.AsSpan(_position));
        _position += 4;
        return value;
    }

    public float ReadSingle()
    {
        float value = BinaryPrimitives.ReadSingleLittleEndian(_data.AsSpan(_position));
        _position += 4;
        return value;
    }

    public double ReadDouble()
    {
        double value = BinaryPrimitives.ReadDoubleLittleEndian(_data.AsSpan(_position));
        _position += 8;
        return value;
    }

    /// <summary>Read a variable-length integer, 7 bits per byte, low bits first.</summary>
    public long ReadVarLong()
    {
        long value = 0;
        int shift = 0;
        while (true)
        {
            byte b = _data[_position++];
            // Each byte adds its low seven bits at the next shift, and a clear high bit ends the
            // value, so 0xAC 0x02 gives 44 + (2 << 7) = 300.
            value |= (long)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return value;
            shift += 7;
        }
    }

    public string ReadString(int length)
    {
        string value = Encoding.UTF8.GetString(_data, _position, length);
        _position += length;
        return value;
    }

    public double[] ReadVector3()
    {
        // Array initialisers evaluate left to right, so the three doubles are taken in stream
        // order as X, Y, Z.
        return new[] { ReadDouble(), ReadDouble(), ReadDouble() };
    }

    public float[] ReadFloat4()
    {
        return new[] { ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle() };
    }

    public float[] ReadMatrix3x3()
    {
        var matrix = new float[9];
        for (int i = 0; i < 9; i++)
            matrix[i] = ReadSingle();
        return matrix;
    }
}
