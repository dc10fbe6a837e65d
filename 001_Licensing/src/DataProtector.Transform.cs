using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AlriLin.Licensing;

public static partial class DataProtector
{
    /// <summary>
    /// Passes the bytes through CryptProtectData or CryptUnprotectData for the current user, with
    /// the entropy as the extra secret, and copies the result out of the blob Windows allocated.
    /// </summary>
    private static byte[] Transform(byte[] data, byte[] entropy, bool protect)
    {
        var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
        var entropyHandle = GCHandle.Alloc(entropy, GCHandleType.Pinned);
        var output = new DataBlob();
        try
        {
            var input = new DataBlob { Size = data.Length, Data = dataHandle.AddrOfPinnedObject() };
            var extra = new DataBlob { Size = entropy.Length, Data = entropyHandle.AddrOfPinnedObject() };
            bool ok = protect
                ? CryptProtectData(ref input, null, ref extra, 0, 0, UiForbidden, out output)
                : CryptUnprotectData(ref input, 0, ref extra, 0, 0, UiForbidden, out output);
            if (!ok)
                throw new CryptographicException(Marshal.GetLastWin32Error());

            var result = new byte[output.Size];
            Marshal.Copy(output.Data, result, 0, output.Size);
            return result;
        }
        finally
        {
            if (output.Data != 0) LocalFree(output.Data);
            dataHandle.Free();
            entropyHandle.Free();
        }
    }
}
