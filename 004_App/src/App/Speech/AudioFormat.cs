/*
 * Identifies and tidies audio byte arrays. DetectExtension picks a file extension from leading
 * byte signatures, then from the content type, and otherwise falls back to WAV. FixWavHeader
 * rewrites a RIFF/WAVE array's declared lengths to match its real size. DescribeAudio builds a
 * short label from the extension, the WAV format fields and the size. All three use BytesEqual for
 * tag checks at fixed offsets.
 */
using System;
using System.Text;
using App.Strings;

namespace App.Speech
{
    internal static class AudioFormat
    {
        /// <summary>
        /// Compares each char of value, as its numeric code, with the byte at the same position
        /// from offset. It returns false when the array is too short to hold the whole value, so
        /// callers can probe any offset without their own bounds checks.
        /// </summary>
        static bool BytesEqual(byte[] data, int offset, string value)
        {
            if (data.Length < offset + value.Length) return false;
            for (int i = 0; i < value.Length; i++)
            {
                if (data[offset + i] != value[i]) return false;
            }
            return true;
        }

        public static string DetectExtension(byte[] data, string contentType)
        {
            // Byte signatures are tried before the content type, and the first match wins. WAV
            // needs both tags, at 0 and at 8, because the four bytes between them hold the RIFF
            // size.
            if (BytesEqual(data, 0, StringTable.WavRiffTag()) && BytesEqual(data, 8, StringTable.WavWaveTag()))
            {
                return StringTable.WavExtension();
            }
            if (BytesEqual(data, 0, StringTable.AudioSignature2()))
            {
                return StringTable.AudioExtension2();
            }
            if (BytesEqual(data, 0, StringTable.AudioSignature3()))
            {
                return StringTable.AudioExtension3();
            }
            if (BytesEqual(data, 4, StringTable.AudioSignature4()))
            {
                return StringTable.AudioExtension4();
            }
            if (BytesEqual(data, 0, StringTable.Mp3Signature()))
            {
                return StringTable.Mp3Extension();
            }
            // A bare MPEG audio frame has no tag, so its frame sync is tested instead: a first
            // byte of 0xFF and the top three bits of the second byte set, as in 0xFF 0xFB.
            if (data.Length > 2 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0)
            {
                return StringTable.Mp3Extension();
            }

            // A null content type is replaced before lowercasing. The tests use Contains, so extra
            // text around the media type still matches.
            string type = (contentType ?? StringTable.GetString113()).ToLowerInvariant();
            if (type.Contains(StringTable.AudioContentTypeWav()))
            {
                return StringTable.WavExtension();
            }
            if (type.Contains(StringTable.AudioContentTypeMp3A()) || type.Contains(StringTable.AudioContentTypeMp3B()))
            {
                return StringTable.Mp3Extension();
            }
            if (type.Contains(StringTable.AudioContentType2A()) || type.Contains(StringTable.AudioContentType2B()))
            {
                return StringTable.AudioExtension2();
            }
            if (type.Contains(StringTable.AudioContentType3()))
            {
                return StringTable.AudioExtension3();
            }
            if (type.Contains(StringTable.AudioContentType4A()) || type.Contains(StringTable.AudioContentType4B()))
            {
                return StringTable.AudioExtension4();
            }
            return StringTable.WavExtension();
        }

        public static void FixWavHeader(byte[] wav)
        {
            if (wav.Length < 44 || !BytesEqual(wav, 0, StringTable.WavRiffTag()) || !BytesEqual(wav, 8, StringTable.WavWaveTag()))
            {
                return;
            }

            uint riffSize = BitConverter.ToUInt32(wav, 4);
            uint realRiff = (uint)(wav.Length - 8);
            if (riffSize != realRiff)
            {
                BitConverter.GetBytes(realRiff).CopyTo(wav, 4);
            }

            // Walks the chunks after the 12-byte RIFF header. Each chunk has a 4-byte id and a
            // 4-byte size, and its body is padded to an even length, hence the size & 1.
            int i = 12;
            while (i + 8 <= wav.Length)
            {
                uint size = BitConverter.ToUInt32(wav, i + 4);
                if (BytesEqual(wav, i, StringTable.WavDataTag()))
                {
                    // The data chunk is made to run to the end of the array. At offset 36 in a
                    // 10,044-byte array its size becomes 10,000, and the RIFF size above would be
                    // 10,036.
                    uint realData = (uint)(wav.Length - (i + 8));
                    if (size != realData)
                    {
                        BitConverter.GetBytes(realData).CopyTo(wav, i + 4);
                    }
                    return;
                }
                // A zero or overlong size means the chunk list can't be followed, so the walk
                // stops without changing any data size.
                if (size == 0 || size > wav.Length - i - 8)
                {
                    return;
                }
                i += 8 + (int)size + (((int)size) & 1);
            }
        }

        public static string DescribeAudio(byte[] data, string extension)
        {
            var description = new StringBuilder(extension.TrimStart('.').ToUpperInvariant());

            // The format fields are read at their places in the canonical layout, where the fmt
            // chunk starts at 12. The length test covers the 16-bit read at 34.
            if (BytesEqual(data, 0, StringTable.WavRiffTag()) && BytesEqual(data, 8, StringTable.WavWaveTag()) && data.Length > 36)
            {
                int sampleRate = BitConverter.ToInt32(data, 24);
                int channels = BitConverter.ToInt16(data, 22);
                int bits = BitConverter.ToInt16(data, 34);
                if (sampleRate > 0 && sampleRate < 400000)
                {
                    description.Append(StringTable.GetString114())
                        .Append((sampleRate / 1000d).ToString(StringTable.SampleRateFormat()))
                        .Append(StringTable.SampleRateSuffix())
                        .Append(channels == 1 ? StringTable.MonoLabel() : channels.ToString() + StringTable.ChannelsSuffix())
                        .Append(StringTable.GetString254())
                        .Append(bits)
                        .Append(StringTable.BitsSuffix());
                }
            }

            // The size is shown in whole kibibytes by integer division, so a 10,044-byte array
            // shows 9 and one under 1,024 bytes shows 0.
            description.Append(StringTable.GetString114())
                .Append(data.Length / 1024)
                .Append(StringTable.KilobytesSuffix());
            return description.ToString();
        }
    }
}
