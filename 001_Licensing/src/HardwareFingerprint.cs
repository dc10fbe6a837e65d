/*
 * Turns machine traits into hashed identifiers. HardwareIdentifiers takes raw values from
 * TryGetSmbiosUuid and TryGetSystemDiskSerial, salts each with its tag, hashes it with SHA-256,
 * and returns the results as base64url strings cached for the process. MachineFingerprint derives
 * one id the same way from a registry value, falling back to the machine and user names. Errors
 * while reading a source are swallowed, so that source is simply left out.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using App.Text;
using Microsoft.Win32.SafeHandles;

namespace AlriLin.Licensing;

/// <summary>
/// Cria um fingerprint estável da máquina. Nunca expõe dados de hardware diretamente:
/// tudo é hasheado antes de sair do PC.
/// </summary>
public static partial class HardwareIdentifiers
{
    /// <summary>
    /// Filled by the first GetIdentifiers call. The ??= is not locked, so concurrent first calls
    /// may each build the array, and the last assignment is kept.
    /// </summary>
    private static string[] _cachedComponents;

    private const uint IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x2D1080;
    private const uint IOCTL_STORAGE_QUERY_PROPERTY    = 0x2D1400;
    private const uint FILE_SHARE_RW  = 3;
    private const uint OPEN_EXISTING  = 3;

    [DllImport("kernel32.dll", EntryPoint = "GetSystemFirmwareTable", SetLastError = true)]
    private static extern uint GetSystemFirmwareTable(
        uint dwFirmwareTableProviderSignature, uint dwFirmwareTableID,
        byte[] pFirmwareTableBuffer, uint dwBufferSize);

    [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFile(
        string lpFileName, uint dwDesiredAccess, uint dwShareMode,
        nint lpSecurityAttributes, uint dwCreationDisposition,
        uint dwFlagsAndAttributes, nint hTemplateFile);

    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    private static extern bool DeviceIoControl(
        SafeFileHandle hDevice, uint dwIoControlCode,
        byte[] inBuf, int inBufSize, byte[] outBuf, int outBufSize,
        out int bytesReturned, nint pOverlapped);

    public static string[] GetIdentifiers() => _cachedComponents ??= BuildComponents();

    private static string[] BuildComponents()
    {
        var list = new List<string>();

        // Tryx turns an exception into null, which AddComponent drops, so the result holds zero,
        // one or two entries.
        AddComponent(list, StringTable.GetString26(), Tryx(TryGetSmbiosUuid));
        AddComponent(list, StringTable.GetString27(), Tryx(TryGetSystemDiskSerial));

        return list.ToArray();
    }

    private static void AddComponent(List<string> list, string tag, string raw)
    {
        // Null, empty or whitespace-only values add nothing.
        if (string.IsNullOrWhiteSpace(raw)) return;
        // Trimming and upper-casing make the same value hash alike despite padding or case. The
        // tag keeps equal raw values from different sources from producing the same hash.
        var saltedRaw = StringTable.GetString28() + tag + StringTable.GetString29() + raw.Trim().ToUpperInvariant();
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(saltedRaw));
        // A 32-byte hash is 44 base64 characters ending in one '='. Trimming leaves 43, and '+'
        // and '/' become '-' and '_'.
        list.Add(Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
    }

    private static string Tryx(Func<string> f)
    {
        try { return f(); } catch (Exception) { return null; }
    }

    private static readonly HashSet<string> BuildBlankSmbiosValues = new(StringComparer.OrdinalIgnoreCase)
    {
        StringTable.GetString37(), StringTable.GetString38(), StringTable.GetString39(), StringTable.GetString40(), StringTable.GetString41()
    };
}

public static class MachineFingerprint
{
    private static string _cachedId;

    public static string GetMachineId() => _cachedId ??= GetSoftwareGuid();

    private static string GetSoftwareGuid()
    {
        string machine = null;
        try
        {
            using var k = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Registry64).OpenSubKey(StringTable.GetString66());
            // Opens the 64-bit registry view so a 32-bit process reads the same HKLM key. A
            // missing key or a non-string value leaves machine null.
            machine = k?.GetValue(StringTable.GetString67()) as string;
        }
        catch (Exception) { }

        // Used when the registry read fails or finds nothing. Joining the machine and user names
        // makes this fallback differ per Windows user.
        machine ??= Environment.MachineName + StringTable.GetString68() + Environment.UserName;

        // Prefixed with a StringTable salt and encoded as 43-character base64url, like the
        // hardware components.
        var sw = SHA256.HashData(Encoding.UTF8.GetBytes(StringTable.GetString69() + machine));
        return Convert.ToBase64String(sw).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
