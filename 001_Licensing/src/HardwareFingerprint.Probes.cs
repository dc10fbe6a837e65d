using System.Runtime.InteropServices;
using System.Text;

namespace AlriLin.Licensing;

public static partial class HardwareIdentifiers
{
    /// <summary>
    /// Reads the raw SMBIOS table ('RSMB' provider) and returns the system UUID of the type 1
    /// structure, or null when it is missing or one of the blank placeholder values.
    /// </summary>
    private static string TryGetSmbiosUuid()
    {
        const uint rsmb = 0x52534D42;
        uint size = GetSystemFirmwareTable(rsmb, 0, null, 0);
        if (size == 0) return null;
        var buffer = new byte[size];
        if (GetSystemFirmwareTable(rsmb, 0, buffer, size) != size) return null;

        // The table data follows an 8-byte header; each structure has a formatted part of the
        // length given in its second byte, then strings ending with a double NUL.
        int pos = 8;
        while (pos + 4 <= buffer.Length)
        {
            byte type = buffer[pos], length = buffer[pos + 1];
            if (type == 1 && length >= 0x18 && pos + 0x18 <= buffer.Length)
            {
                var raw = new byte[16];
                Array.Copy(buffer, pos + 8, raw, 0, 16);
                var uuid = new Guid(raw).ToString();
                return BuildBlankSmbiosValues.Contains(uuid) ? null : uuid;
            }
            if (type == 127 || length < 4) break;
            pos += length;
            while (pos + 1 < buffer.Length && (buffer[pos] != 0 || buffer[pos + 1] != 0)) pos++;
            pos += 2;
        }
        return null;
    }

    /// <summary>
    /// Finds the physical disk that holds the system volume and returns its serial number from the
    /// storage device descriptor, or null.
    /// </summary>
    private static string TryGetSystemDiskSerial()
    {
        var root = Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\');
        if (string.IsNullOrEmpty(root)) return null;

        uint diskNumber;
        using (var volume = CreateFile(@"\\.\" + root, 0, FILE_SHARE_RW, 0, OPEN_EXISTING, 0, 0))
        {
            if (volume.IsInvalid) return null;
            var number = new byte[12]; // STORAGE_DEVICE_NUMBER: type, device number, partition
            if (!DeviceIoControl(volume, IOCTL_STORAGE_GET_DEVICE_NUMBER, null, 0, number, number.Length, out _, 0)) return null;
            diskNumber = BitConverter.ToUInt32(number, 4);
        }

        using var disk = CreateFile(@"\\.\PhysicalDrive" + diskNumber, 0, FILE_SHARE_RW, 0, OPEN_EXISTING, 0, 0);
        if (disk.IsInvalid) return null;
        var query = new byte[12]; // STORAGE_PROPERTY_QUERY: StorageDeviceProperty, PropertyStandardQuery
        var descriptor = new byte[1024];
        if (!DeviceIoControl(disk, IOCTL_STORAGE_QUERY_PROPERTY, query, query.Length, descriptor, descriptor.Length, out int read, 0)) return null;

        int offset = (int)BitConverter.ToUInt32(descriptor, 24); // SerialNumberOffset
        if (offset <= 0 || offset >= read) return null;
        int end = Array.IndexOf(descriptor, (byte)0, offset);
        return Encoding.ASCII.GetString(descriptor, offset, (end < 0 ? read : end) - offset).Trim();
    }
}
