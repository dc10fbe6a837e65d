/*
 * Reads a sector-based compound file. ReadHeader checks the 8-byte signature and the sector sizes
 * in the first 512 bytes, then builds the sector allocation table in LoadFat, loads the directory,
 * and loads the MiniFAT. It sets the ready flag only when the FAT and directory loads succeed
 * without an exception. Header and sector reads go through ReadAt on one shared stream, which
 * seeks before every read. ReadStream and ReadMiniStream turn chains of regular or mini sectors
 * into byte arrays, and loop budgets and size caps stop cyclic or oversized tables. ValueBox and
 * the JSON-mapped settings, export and mail types are small data holders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Reporting;

/// <summary>
/// Mutable holder for one int, one uint, one long and one string, each with a getter and setter
/// pair. GetEntrySize reads the long slot of a box returned by FindEntry.
/// </summary>
public sealed class ValueBox
{
    public string GetStringValue() => stringValue;
    public void SetStringValue(string value) => stringValue = value;

    public int GetIntValue() => intValue;
    public void SetIntValue(int value) => intValue = value;

    public uint GetUIntValue() => uintValue;
    public void SetUIntValue(uint value) => uintValue = value;

    public long GetLongValue() => longValue;
    public void SetLongValue(long value) => longValue = value;

    /// <summary>
    /// True only when the int slot holds exactly 2. The other slots play no part.
    /// </summary>
    public bool IsSpecialKind() => GetIntValue() == 2;

    int intValue;

    uint uintValue;

    long longValue;

    /// <summary>
    /// The initial string comes from StringDecoder, not from any setter.
    /// </summary>
    string stringValue = global::Resources.StringDecoder.GetString18();
}

public sealed partial class CompoundFileReader : IDisposable
{
    /// <summary>
    /// Sector numbers at or above this value are markers, not sector positions. The chain walks and
    /// header scans here stop on them.
    /// </summary>
    const uint MaxRegularSector = 0xFFFFFFFA;

    /// <summary>
    /// ReadMiniStream uses this as the next mini sector when the current index is past the MiniFAT.
    /// It is above MaxRegularSector, so the walk ends.
    /// </summary>
    const uint EndOfChain = 0xFFFFFFFE;

    /// <summary>
    /// Fills FAT slots whose sector could not be read. It also seeds miniStreamCutoff until the
    /// header supplies the real cutoff.
    /// </summary>
    const uint FreeSector = 0xFFFFFFFF;

    /// <summary>
    /// A cap of 8,388,608 on FAT entries, MiniFAT entries and collected FAT sector numbers,
    /// bounding memory for a corrupt or oversized header.
    /// </summary>
    const int MaxEntries = 8_388_608;

    /// <summary>
    /// The expected first 8 header bytes. ReadHeader returns without setting ready on any mismatch.
    /// </summary>
    static readonly byte[] Signature =
    [
        0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1
    ];

    /// <summary>
    /// The single source stream. Each ReadAt call sets Position before reading, so no read relies
    /// on where the previous one stopped.
    /// </summary>
    readonly Stream stream;

    /// <summary>
    /// When true, Dispose closes the stream. The path constructor passes true because OpenFile
    /// created the stream.
    /// </summary>
    readonly bool ownsStream;

    /// <summary>
    /// Set only at the end of a successful ReadHeader and cleared if it throws. It stays false for
    /// an unopenable file, because ReadAt then fails on the empty stream.
    /// </summary>
    bool ready;

    public bool IsReady() => ready;
    void SetReady(bool value) => ready = value;

    /// <summary>
    /// OpenFile catches every failure, so a bad path gives a reader over an empty stream rather
    /// than an exception here.
    /// </summary>
    public CompoundFileReader(string path) : this(OpenFile(path), true) { }

    uint[] fat = [];                                        // FAT: sector number -> next sector

    uint[] miniFat = [];                                    // MiniFAT: mini sector -> next mini sector

    byte[] miniStream = [];                                 // mini-stream content

    /// <summary>
    /// Bytes per regular sector, 1 &lt;&lt; sectorShift. It stays zero until ReadHeader accepts the
    /// shift.
    /// </summary>
    int sectorSize;

    /// <summary>
    /// Bytes per mini sector, 1 &lt;&lt; miniShift. ReadMiniStream multiplies mini sector numbers
    /// by it.
    /// </summary>
    int miniSectorSize;

    /// <summary>
    /// The size threshold read from header offset 56. It keeps the FreeSector value until a header
    /// is parsed.
    /// </summary>
    uint miniStreamCutoff = FreeSector;

    /// <summary>
    /// Opens the file read-only while letting others read, write or delete it, using a 64 KiB
    /// buffer. Any failure returns Stream.Null.
    /// </summary>
    static Stream OpenFile(string path)
    {
        try
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete, 65536);
        }
        catch
        {
            return Stream.Null;
        }
    }

    /// <summary>
    /// Parses the 512-byte header from little-endian fields at fixed offsets. For example,
    /// sectorShift 9 gives 512-byte sectors and miniShift 6 gives 64-byte mini sectors. LoadFat
    /// must run before the directory and MiniFAT loads. A MiniFAT load that reads nothing still
    /// lets ready become true, with miniFat left empty.
    /// </summary>
    void ReadHeader()
    {
        try
        {
            byte[] header = new byte[512];
            if (!this.ReadAt(0, header, 512)) { return; }
            for (int i = 0; i < 8; i++)
            {
                if (header[i] != Signature[i]) { return; }
            }
            int sectorShift = ReadUInt16(header, 30), miniShift = ReadUInt16(header, 32);
            // A mini shift of 2 to 12 limits mini sectors to 4 to 4096 bytes. Out-of-range shifts
            // return early and leave ready false.
            if (sectorShift is < 7 or > 20 || miniShift is < 2 or > 12) { return; }     // sector 128..1 MB
            sectorSize = 1 << sectorShift;
            miniSectorSize = 1 << miniShift;
            uint fatCount = ReadUInt32(header, 44), directoryStart = ReadUInt32(header, 48);
            miniStreamCutoff = ReadUInt32(header, 56);
            uint miniFatStart = ReadUInt32(header, 60), miniFatCount = ReadUInt32(header, 64), difatStart = ReadUInt32(header, 68), difatCount = ReadUInt32(header, 72);
            if (!this.LoadFat(header, fatCount, difatStart, difatCount)) { return; }
            if (!this.LoadDirectory(directoryStart)) { return; }
            this.LoadMiniFat(miniFatStart, miniFatCount);
            this.SetReady(true);
        }
        catch
        {
            // Any exception from parsing or from the loaders leaves the reader marked not ready.
            this.SetReady(false);
        }
    }

    /// <summary>
    /// Collects FAT sector numbers from the 109 header slots at offset 76 and then from the DIFAT
    /// chain. It reads those sectors into one flat array where entry n holds the sector after
    /// sector n. With 512-byte sectors, perSector is 128, so three FAT sectors give 384 entries.
    /// Returns false when no FAT sector was found or the table would exceed MaxEntries.
    /// </summary>
    bool LoadFat(byte[] header, uint fatCount, uint difatStart, uint difatCount)
    {
        int perSector = sectorSize / 4;
        System.Collections.Generic.List<uint> fatSectors = [];
        for (int i = 0; i < 109; i++)
        {
            uint sector = ReadUInt32(header, 76 + (i * 4));
            // Header slots are read in order, and the first marker value ends the list, so later
            // slots are ignored.
            if (sector >= MaxRegularSector) { break; }
            fatSectors.Add(sector);
        }
        uint next = difatStart;
        HashSet<uint> seen = [];                              // loop guard on hostile FAT chains
        byte[] buffer = new byte[sectorSize];
        // Allows the declared DIFAT count plus 1024 extra sectors. A wrong header count then
        // neither cuts the chain short nor lets it run unbounded; the seen set separately stops
        // cycles.
        long budget = difatCount + 1024;
        while (next < MaxRegularSector && seen.Add(next) && budget-- > 0 && fatSectors.Count < MaxEntries)
        {
            if (!this.ReadSector(next, buffer)) { break; }
            // Each DIFAT sector holds perSector - 1 FAT sector numbers and uses its last slot as
            // the link to the next DIFAT sector. With 512-byte sectors that is 127 numbers plus
            // the link.
            for (int j = 0; j < perSector - 1; j++)
            {
                uint sector = ReadUInt32(buffer, j * 4);
                if (sector < MaxRegularSector) { fatSectors.Add(sector); }
            }
            next = ReadUInt32(buffer, (perSector - 1) * 4);
        }
        if (fatSectors.Count == 0) { return false; }
        // A nonzero header count trims the collected numbers to the first fatCount. A zero count,
        // or one at least as large as the list, keeps everything found.
        if (fatCount > 0 && fatCount < fatSectors.Count) { fatSectors = fatSectors.GetRange(0, (int)fatCount); }
        long total = (long)fatSectors.Count * perSector;
        if (total > MaxEntries) { return false; }
        fat = new uint[total];
        for (int k = 0; k < fatSectors.Count; k++)
        {
            if (!this.ReadSector(fatSectors[k], buffer))
            {
                // An unreadable FAT sector becomes a block of FreeSector entries, so the whole
                // load does not fail.
                for (int x = 0; x < perSector; x++) { fat[(k * perSector) + x] = FreeSector; }
                continue;
            }
            for (int y = 0; y < perSector; y++) { fat[(k * perSector) + y] = ReadUInt32(buffer, y * 4); }
        }
        return true;
    }

    /// <summary>
    /// Reads count regular sectors of MiniFAT data from start and splits them into little-endian
    /// entries. With 512-byte sectors and count 2, that is up to 1024 bytes, or 256 entries. A
    /// marker start, a zero count, or an empty or oversized result leaves miniFat unchanged.
    /// </summary>
    void LoadMiniFat(uint start, uint count)
    {
        if (start >= MaxRegularSector || count == 0) { return; }
        long length = (long)count * sectorSize;
        byte[] data = this.ReadStream(start, length);       // regular stream: MiniFAT table
        int entries = data.Length / 4;
        if (entries is <= 0 or > MaxEntries) { return; }
        miniFat = new uint[entries];
        for (int i = 0; i < entries; i++) { miniFat[i] = ReadUInt32(data, i * 4); }
    }

    // Content of a regular stream.
    byte[] ReadStream(uint start, long maxLength = -1)
    {
        // A marker start such as EndOfChain or FreeSector yields an empty array.
        if (start >= MaxRegularSector) { return []; }
        MemoryStream output = new();
        byte[] buffer = new byte[sectorSize];
        // Copies whole sectors, so the length is a multiple of sectorSize and can pass maxLength.
        // For example, maxLength 1000 with 512-byte sectors stops after two sectors, at 1024
        // bytes. A negative maxLength reads the whole chain, and an unreadable sector ends the
        // result early.
        foreach (uint sector in this.SectorChain(start))
        {
            if (!this.ReadSector(sector, buffer)) { break; }
            output.Write(buffer, 0, sectorSize);
            if (maxLength >= 0 && output.Length >= maxLength) { break; }
        }
        return output.ToArray();
    }

    /// <summary>
    /// Follows a MiniFAT chain inside the in-memory mini stream, where mini sector n starts at n *
    /// miniSectorSize. With 64-byte mini sectors, sector 5 starts at byte 320. It copies whole mini
    /// sectors, so the result may overshoot maxLength.
    /// </summary>
    byte[] ReadMiniStream(uint start, long maxLength = -1)
    {
        if (miniStream.Length == 0) { return []; }
        MemoryStream output = new();
        uint current = start;
        // At most miniFat.Length + 1 mini sectors are copied, which ends a cyclic chain.
        long budget = miniFat.Length + 1;
        while (current < MaxRegularSector && budget-- > 0)
        {
            long offset = (long)current * miniSectorSize;
            // A sector that would run past the end of the mini stream ends the walk instead of
            // copying a partial block.
            if (offset + miniSectorSize > miniStream.Length) { break; }
            output.Write(miniStream, (int)offset, miniSectorSize);
            if (maxLength >= 0 && output.Length >= maxLength) { break; }
            // A number outside the MiniFAT counts as the end of the chain, so the current sector
            // is kept but nothing after it.
            current = current < miniFat.Length ? miniFat[(int)current] : EndOfChain;
        }
        return output.ToArray();
    }

    /// <summary>
    /// Returns the long slot of the entry that FindEntry returns, or 0 when it returns none.
    /// </summary>
    public long GetEntrySize(string name) => this.FindEntry(name)?.GetLongValue() ?? 0;

    /// <summary>
    /// Sector n starts one sector size past the file start, because the first block holds the
    /// header. With 512-byte sectors, sector 0 is at 512 and sector 3 at 2048. The sum uses long so
    /// that large sector numbers cannot overflow.
    /// </summary>
    bool ReadSector(uint sector, byte[] buffer) => this.ReadAt((sector + 1L) * sectorSize, buffer, sectorSize);

    /// <summary>
    /// Fills buffer[0..count) from position. Returns false for a range outside the stream or an
    /// early end of data. It loops because Stream.Read may return fewer bytes than asked.
    /// </summary>
    bool ReadAt(long position, byte[] buffer, int count)
    {
        if (position < 0 || position + count > stream.Length) { return false; }
        stream.Position = position;
        int read = 0;
        while (read < count)
        {
            int chunk = stream.Read(buffer, read, count - read);
            if (chunk <= 0) { return false; }
            read += chunk;
        }
        return true;
    }

    /// <summary>
    /// Both helpers read little-endian values. AsSpan throws when offset plus width passes the end
    /// of the array.
    /// </summary>
    static int ReadUInt16(byte[] data, int offset) => System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset, 2));

    static uint ReadUInt32(byte[] data, int offset) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset, 4));

    public void Dispose()
    {
        // A stream passed in with ownsStream false stays open for its owner.
        if (ownsStream) { stream.Dispose(); }
    }
}

public sealed partial class ProjectSettings
{
    /// <summary>
    /// Each JSON name here is snake_case and differs from its property name.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("smtp_secret")]

    public string SmtpSecret
    {
        get => smtpSecret;
        set => smtpSecret = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("sender_name")]

    public string SenderName
    {
        get => senderName;
        set => senderName = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("project")]

    public string Project
    {
        get => project;
        set => project = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("register_path")]

    public string RegisterPath
    {
        get => registerPath;
        set => registerPath = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("auto_send")]

    public bool AutoSend
    {
        get => autoSend;
        set => autoSend = value;
    }

    /// <summary>
    /// Recipients and SMTP settings are exposed by methods, not properties, so System.Text.Json
    /// neither writes nor reads them as part of this class.
    /// </summary>
    public List<string> GetRecipients() => recipients;

    public void SetRecipients(List<string> value) => recipients = value;

    public SmtpSettings GetSmtpSettings() => smtpSettings;

    /// <summary>
    /// String fields start empty, so IsConfigured can read SmtpSecret.Length on a new instance.
    /// </summary>
    string smtpSecret = string.Empty;

    string senderName = string.Empty;

    string project = string.Empty;

    string registerPath = string.Empty;

    bool autoSend;

    List<string> recipients = [];

    SmtpSettings smtpSettings = new();

    /// <summary>
    /// A computed flag kept out of JSON. It is true only when the nested SMTP settings report
    /// configured and the secret is non-empty.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsConfigured => GetSmtpSettings().IsConfigured && SmtpSecret.Length > 0;

    /// <summary>
    /// Joins the roaming application-data folder with two folder names from StringDecoder.
    /// GetSettingsFilePath builds on this path.
    /// </summary>
    public static string GetAppDataDirectory() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), global::Resources.StringDecoder.GetAppFolderName(), global::Resources.StringDecoder.GetAppSubfolderName());

    public static string GetSettingsFilePath() => Path.Combine(GetAppDataDirectory(), global::Resources.StringDecoder.GetSettingsFileName());

    /// <summary>
    /// Joins the user's Documents folder with two folder names from StringDecoder.
    /// </summary>
    public static string GetDocumentsPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), global::Resources.StringDecoder.GetDocumentsFolderName(), global::Resources.StringDecoder.GetDocumentsSubfolderName());

    /// <summary>
    /// Shared serializer options that produce indented JSON.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
}

/// <summary>
/// JSON shape of one export: a name and its CSV text, under the keys name and csv.
/// </summary>
public sealed class ExportFile
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]

    public string Name
    {
        get => name;
        set => name = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("csv")]

    public string Csv
    {
        get => csv;
        set => csv = value;
    }

    /// <summary>
    /// Both fields start with the same string from StringDecoder.
    /// </summary>
    string name = global::Resources.StringDecoder.GetString18();

    string csv = global::Resources.StringDecoder.GetString18();
}

/// <summary>
/// JSON shape of a mail draft. Its sendable key is computed from Blocked.
/// </summary>
public sealed class MailDraft
{
    [System.Text.Json.Serialization.JsonPropertyName("to")]

    public string To
    {
        get => to;
        set => to = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("cc")]

    public string Cc
    {
        get => cc;
        set => cc = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("subject")]

    public string Subject
    {
        get => subject;
        set => subject = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("body")]

    public string Body
    {
        get => body;
        set => body = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("coordinator")]

    public string Coordinator
    {
        get => coordinator;
        set => coordinator = value;
    }

    [System.Text.Json.Serialization.JsonPropertyName("blocked")]

    public string Blocked
    {
        get => blocked;
        set => blocked = value;
    }

    /// <summary>
    /// Written to JSON as sendable. Being get-only, it is derived from Blocked and never read back
    /// from JSON. It is true only when Blocked is empty.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("sendable")]

    public bool IsSendable => Blocked.Length == 0;

    string to = string.Empty;

    string cc = string.Empty;

    string subject = string.Empty;

    string body = string.Empty;

    string coordinator = string.Empty;

    string blocked = string.Empty;
}
