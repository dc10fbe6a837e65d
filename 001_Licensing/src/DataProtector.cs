/*
 * Encrypts and decrypts byte arrays with Windows DPAPI under the current user's key, through
 * P/Invoke into crypt32. Protect and Unprotect encode the entropy string as UTF-8 and pass it to
 * Transform with a direction flag. Data can only be unprotected by the same Windows user with the
 * same entropy string.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace AlriLin.Licensing;

/// <summary>Helpers de proteção minimal (DPAPI).</summary>
public static partial class DataProtector
{
    [DllImport("crypt32.dll", EntryPoint = "CryptProtectData", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CryptProtectData(
        ref DataBlob dataIn, string description, ref DataBlob entropy, nint reserved, nint prompt, int flags, out DataBlob dataOut);

    [DllImport("crypt32.dll", EntryPoint = "CryptUnprotectData", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CryptUnprotectData(
        ref DataBlob dataIn, nint description, ref DataBlob entropy, nint reserved, nint prompt, int flags, out DataBlob dataOut);

    /// <summary>
    /// Frees the output buffer that DPAPI allocates for dataOut.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
    private static extern nint LocalFree(nint handle);

    private const int UiForbidden = 0x1;

    /// <summary>
    /// Mirrors the native DATA_BLOB layout: a byte count, then a pointer. Field order matters for
    /// marshalling.
    /// </summary>
    private struct DataBlob { public int Size; public nint Data; }

    /// <summary>Protege bytes com a chave do usuário atual (DPAPI, escopo CurrentUser).</summary>
    public static byte[] Protect(byte[] data, string entropy)
        => Transform(data, Encoding.UTF8.GetBytes(entropy), true);

    /// <summary>Desprotege bytes com a chave do usuário atual.</summary>
    public static byte[] Unprotect(byte[] data, string entropy)
        => Transform(data, Encoding.UTF8.GetBytes(entropy), false);
}
