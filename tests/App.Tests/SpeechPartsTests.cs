using System.Text;
using App.Speech;

namespace App.Tests;

public class SpeechPartsTests
{
    private static byte[] Wav(int dataLength, uint riffSize, uint dataSize)
    {
        var wav = new byte[44 + dataLength];
        Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
        BitConverter.GetBytes(riffSize).CopyTo(wav, 4);
        Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
        BitConverter.GetBytes(16u).CopyTo(wav, 16);
        Encoding.ASCII.GetBytes("data").CopyTo(wav, 36);
        BitConverter.GetBytes(dataSize).CopyTo(wav, 40);
        return wav;
    }

    [Fact]
    public void AudioFormat_TellsMp3ByItsBytesAndFallsBackToWav()
    {
        // A WAV is told by its bytes in the speech tests.
        Assert.Equal(".mp3", AudioFormat.DetectExtension([0xFF, 0xFB, 0x90, 0x00], null));
        Assert.Equal(".wav", AudioFormat.DetectExtension([1, 2, 3, 4], null));
    }

    [Fact]
    public void AudioFormat_FixWavHeader_WritesTheRealRiffAndDataSizes()
    {
        // A streamed WAV carries placeholder sizes; the header must match the bytes received.
        var wav = Wav(1000, 0xFFFFFFFF, 0xFFFFFFFF);
        AudioFormat.FixWavHeader(wav);
        Assert.Equal(1036u, BitConverter.ToUInt32(wav, 4));
        Assert.Equal(1000u, BitConverter.ToUInt32(wav, 40));
    }
}
