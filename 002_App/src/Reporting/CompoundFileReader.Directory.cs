using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Reporting;

public sealed partial class CompoundFileReader
{
    /// <summary>
    /// Directory entries in file order: name (string), object type (int), start sector (uint)
    /// and stream size (long).
    /// </summary>
    List<ValueBox> entries = [];

    /// <summary>
    /// Reads the header, FAT, directory and MiniFAT at once; IsReady tells whether that worked.
    /// The stream is disposed with the reader only when ownsStream is true.
    /// </summary>
    public CompoundFileReader(Stream stream, bool ownsStream)
    {
        this.stream = stream;
        this.ownsStream = ownsStream;
        this.ReadHeader();
    }

    /// <summary>
    /// Each 128-byte directory entry holds a UTF-16 name of up to 32 characters with its byte
    /// length (terminator included) at 64, the object type at 66, the start sector at 116 and the
    /// size at 120. The root entry (type 5) owns the mini stream. Fails when no entry is read.
    /// </summary>
    bool LoadDirectory(uint start)
    {
        byte[] data = this.ReadStream(start);
        for (int offset = 0; offset + 128 <= data.Length && entries.Count < MaxEntries; offset += 128)
        {
            int nameLength = System.Math.Min(ReadUInt16(data, offset + 64), 64);
            ValueBox entry = new();
            entry.SetStringValue(Encoding.Unicode.GetString(data, offset, System.Math.Max(nameLength - 2, 0)));
            entry.SetIntValue(data[offset + 66]);
            entry.SetUIntValue(ReadUInt32(data, offset + 116));
            // Version 3 files (512-byte sectors) may leave junk in the size's high half.
            long size = sectorSize == 512 ? ReadUInt32(data, offset + 120) : (long)System.Buffers.Binary.BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(offset + 120, 8));
            entry.SetLongValue(size);
            entries.Add(entry);
        }
        if (entries.Count == 0) { return false; }
        if (entries[0].GetIntValue() == 5) { miniStream = this.ReadStream(entries[0].GetUIntValue(), entries[0].GetLongValue()); }
        return true;
    }

    /// <summary>
    /// Sectors of a regular chain in order, following the FAT. The walk stops on a reserved
    /// marker, a sector past the FAT, or after as many steps as the FAT has entries.
    /// </summary>
    IEnumerable<uint> SectorChain(uint start)
    {
        long budget = fat.Length;
        for (uint sector = start; sector < MaxRegularSector && sector < fat.Length && budget-- > 0; sector = fat[sector])
        {
            yield return sector;
        }
    }

    /// <summary>The first stream entry with this name, ignoring case; null when none.</summary>
    ValueBox FindEntry(string name) => entries.Find(e => e.IsSpecialKind() && string.Equals(e.GetStringValue(), name, System.StringComparison.OrdinalIgnoreCase));
}
