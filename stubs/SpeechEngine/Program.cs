// Stand-in for the local speech process that ModelManager starts (a neural speech model, which can't
// be had here). It speaks the exchange ModelManager's code uses, one line each way on stdin/stdout:
// - started with the model file's path as its argument, it checks the file is there and writes one
//   line when ready (nothing, and exit code 1, when the model is missing);
// - a request is "voice<TAB>output path<TAB>text": it writes a WAV file (24 kHz, 16-bit mono) at the
//   path, a tone 70 ms long per character of the text, lower for a male voice ("?m_..."), and answers
//   with the path; a voice with no voice file "voices/<voice>.bin" beside the model is refused, the
//   answer then being the reason;
// - a line without fields (the quit command) or the end of input ends it.
using System.Text;

namespace SpeechEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string model = args.Length > 0 ? args[0] : "";
        if (!File.Exists(model))
        {
            Console.Error.WriteLine("No model at " + model);
            return 1;
        }
        string voices = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(model)), "voices");
        var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
        var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
        output.WriteLine("ready " + Path.GetFileName(model));

        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] fields = line.Split(new[] { '\t' }, 3);
            if (fields.Length < 3) return 0;
            string voice = fields[0], path = fields[1], text = fields[2];
            if (!File.Exists(Path.Combine(voices, voice + ".bin")))
            {
                output.WriteLine("unknown voice " + voice);
                continue;
            }
            try
            {
                File.WriteAllBytes(path, ToneWave.Tone(text.Length * 0.07, voice.Length > 1 && voice[1] == 'm' ? 140 : 220));
                output.WriteLine(path);
            }
            catch (Exception ex)
            {
                output.WriteLine(ex.Message);
            }
        }
        return 0;
    }
}
