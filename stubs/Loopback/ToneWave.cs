// Part of the speech stand-ins in stubs/ (OrpheusService, SpeechEngine), compiled into each: the audio
// they answer with, a sine tone as a WAV file (24 kHz, 16-bit mono).
using System.Text;

internal static class ToneWave
{
    private const int Rate = 24_000;

    /// <summary>A sine tone of the given length and pitch as a WAV file.</summary>
    public static byte[] Tone(double seconds, double hertz)
    {
        int samples = (int)(seconds * Rate);
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples * 2); w.Write(Encoding.ASCII.GetBytes("WAVE"));
        w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples * 2);
        for (int i = 0; i < samples; i++) w.Write((short)(8000 * Math.Sin(2 * Math.PI * hertz * i / Rate)));
        w.Flush();
        return wav.ToArray();
    }
}
