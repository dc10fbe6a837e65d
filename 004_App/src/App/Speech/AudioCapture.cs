using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace App.Speech;

/// <summary>
/// Microphone capture through winmm.dll: a ring of 8 × 100 ms waveIn buffers at
/// 16 kHz / 16-bit / mono, polled on a background thread and cut into utterances
/// by an adaptive level gate.
/// </summary>
internal sealed partial class AudioCapture : IDisposable
{
    // ---- winmm.dll path: direct P/Invoke, no COM SDK required ---------------

    [StructLayout(LayoutKind.Sequential)]
    private struct WaveHeader
    {
        /// <summary>
        /// Pointer to unmanaged memory from AllocHGlobal, so the driver's writes never move under
        /// the GC.
        /// </summary>
        public IntPtr DataPointer;
        public int    BufferLength;
        public int    BytesRecorded;
        public IntPtr UserData;
        /// <summary>
        /// Loop only tests bit 0 (WHDR_DONE) and clears it before handing the header back.
        /// </summary>
        public int    Flags;            // WHDR_DONE / WHDR_INQUEUE / WHDR_BEGINLOOP
        public int    Loops;
        public IntPtr Next;
        public IntPtr Reserved;
    }

    /// <summary>
    /// Field order and sizes must match the native format block; the driver reads it by layout, not
    /// by name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WaveFormat
    {
        public short FormatTag;         // WAVE_FORMAT_PCM = 1
        public short Channels;
        public int   SamplesPerSec;     // 16000
        public int   AvgBytesPerSec;    // 16000*1*(16/8) = 32000
        public short BlockAlign;        // 1*(16/8) = 2
        public short BitsPerSample;     // 16
        public short ExtraSize;         // 0
    }

    [DllImport("winmm.dll")] private static extern int waveInOpen(
        out IntPtr phwi, int uDeviceID, ref WaveFormat pwfx,
        IntPtr dwCallback, IntPtr dwInstance, int fdwOpen);
    [DllImport("winmm.dll")] private static extern int waveInPrepareHeader(IntPtr hwi, IntPtr pwh, int cbwh);
    [DllImport("winmm.dll")] private static extern int waveInUnprepareHeader(IntPtr hwi, IntPtr pwh, int cbwh);
    [DllImport("winmm.dll")] private static extern int waveInAddBuffer(IntPtr hwi, IntPtr pwh, int cbwh);
    [DllImport("winmm.dll")] private static extern int waveInStart(IntPtr hwi);
    [DllImport("winmm.dll")] private static extern int waveInStop(IntPtr hwi);
    [DllImport("winmm.dll")] private static extern int waveInReset(IntPtr hwi);
    [DllImport("winmm.dll")] private static extern int waveInClose(IntPtr hwi);
    [DllImport("winmm.dll")] private static extern int waveInGetNumDevs();

    /// <summary>
    /// BytesPerSecond = SampleRate × 2 bytes per 16-bit mono sample = 32000; all millisecond maths divides
    /// by it.
    /// </summary>
    private const int SampleRate = 16_000, BytesPerSecond = 32_000;
    /// <summary>
    /// 3200 / 32000 = 0.1 s, so each completed buffer is one 100 ms frame in OnFrame.
    /// </summary>
    private const int BufferBytes = 3200;               // 100 ms of 16-bit mono audio
    private const int RingFrames = 8;                   // 8 × 100 ms

    /// <summary>
    /// 900 ms at 100 ms per frame is nine quiet frames in a row while speaking.
    /// </summary>
    private const int SilenceMs = 900;                 // hangover that ends an utterance
    private const int MinUtteranceMs = 500;            // command vs accidental noise
    private const int MaxUtteranceMs = 20_000;         // safety net only
    /// <summary>
    /// Starting level 300 gives an initial on-threshold of max(300 × 3.5, 450) = 1050.
    /// </summary>
    private double _ambientRms = 300.0;                 // adaptive ambient RMS
    private bool _speaking;
    private int _silenceMs;
    /// <summary>
    /// Set from the caller's thread and read by the capture thread, hence volatile.
    /// </summary>
    private volatile bool _paused;
    private volatile bool _running;
    /// <summary>
    /// Zero means not open; FreeWaveIn resets it so a later Start can open again.
    /// </summary>
    private nint _hwi;
    private Thread? _thread;

    // Raw hWaveIn buffers and their shadow headers — must stay pinned while capturing
    private readonly IntPtr[] _buffers = new IntPtr[RingFrames];
    private readonly IntPtr[] _headers = new IntPtr[RingFrames];
    private readonly List<byte> _samples = new();
    private readonly int _hdrSize = Marshal.SizeOf<WaveHeader>();
    public event Action<string>? Message;
    public event Action<string>? Error;

    public static bool IsDeviceAvailable
    {
        get
        {
            // Any failure loading or calling winmm counts as no device, so callers never see the
            // exception.
            try { return waveInGetNumDevs() > 0; } catch { return false; }
        }
    }

    public bool IsCapturing => _running;

    /// <summary>
    /// Frames keep arriving and being re-queued while muted; only OnFrame is skipped.
    /// </summary>
    public void Mute() => _paused = true;

    /// <summary>
    /// Clears gate state and unmutes but keeps the ambient estimate _ambientRms.
    /// </summary>
    public void ResetState()
    {
        _samples.Clear();
        _speaking = false;
        _silenceMs = 0;
        _paused = false;
    }

    public void Start()
    {
        // A second Start while running is ignored rather than opening another handle.
        if (_running) return;
        if (!IsDeviceAvailable) { Error?.Invoke(StringTable.GetNoDeviceMessage()); return; }

        // Open waveIn at 16 kHz / 16-bit / mono — no callback, the buffers are polled
        var fmt = new WaveFormat
        {
            FormatTag = 1, Channels = 1,
            SamplesPerSec = SampleRate, AvgBytesPerSec = BytesPerSecond,
            BlockAlign = 2, BitsPerSample = 16, ExtraSize = 0
        };
        // Handle comes back through _hwi; on failure nothing was allocated, so no cleanup is
        // needed.
        int rc = waveInOpen(out _hwi, -1 /* WAVE_MAPPER */, ref fmt,
                            IntPtr.Zero, IntPtr.Zero, 0 /* CALLBACK_NULL */);
        if (rc != 0)
        {
            Error?.Invoke(StringTable.GetOpenFailedPrefix() + MmResults.Describe(rc) + StringTable.GetOpenFailedSuffix());
            return;
        }

        // Allocate + prepare + queue 8 buffers
        try
        {
            for (int i = 0; i < RingFrames; i++)
            {
                _buffers[i] = Marshal.AllocHGlobal(BufferBytes);
                _headers[i] = Marshal.AllocHGlobal(_hdrSize);
                var h = new WaveHeader
                {
                    DataPointer  = _buffers[i],
                    BufferLength = BufferBytes
                };
                Marshal.StructureToPtr(h, _headers[i], false);

                waveInPrepareHeader(_hwi, _headers[i], _hdrSize);
                waveInAddBuffer(_hwi, _headers[i], _hdrSize);
            }
        }
        catch (Exception ex)
        {
            // Releases whatever buffers were allocated before the failure and closes the open
            // handle.
            FreeWaveIn();
            Error?.Invoke(StringTable.GetBufferErrorPrefix() + ex.Message);
            return;
        }

        // _running must be true before the thread starts or Loop exits on its first check.
        _running = true;
        _paused = false;
        waveInStart(_hwi);
        _thread = new Thread(Loop) { IsBackground = true, Name = StringTable.GetCaptureThreadName() };
        _thread.Start();
    }

    public void Stop()
    {
        if (!_running) return;
        // Clearing the flag first lets Loop leave its scan before the buffers are freed.
        _running = false;
        try { _thread?.Join(1000); } catch { }
        _thread = null;
        try { waveInStop(_hwi); } catch { }
        // Reset returns every queued buffer to the application so the headers can be unprepared
        // and freed.
        try { waveInReset(_hwi); } catch { }
        // Runs after Stop/Reset; freeing memory still queued to the driver would let it write into
        // freed memory.
        FreeWaveIn();
        _samples.Clear();
        _speaking = false;
    }

    private void FreeWaveIn()
    {
        for (int i = 0; i < RingFrames; i++)
        {
            if (_headers[i] != IntPtr.Zero) { try { waveInUnprepareHeader(_hwi, _headers[i], _hdrSize); } catch { } Marshal.FreeHGlobal(_headers[i]); _headers[i] = IntPtr.Zero; }
            if (_buffers[i] != IntPtr.Zero) { Marshal.FreeHGlobal(_buffers[i]); _buffers[i] = IntPtr.Zero; }
        }
        if (_hwi != IntPtr.Zero) { try { waveInClose(_hwi); } catch { } _hwi = IntPtr.Zero; }
    }

    /// <summary>
    /// Polling loop: scans the ring for headers marked done, hands their data on, and re-queues
    /// them.
    /// </summary>
    private void Loop()
    {
        // One reusable frame buffer; OnFrame copies what it keeps, so reuse is fine.
        var frame = new byte[BufferBytes];
        while (_running)
        {
            bool gotSomething = false;
            for (int i = 0; i < RingFrames && _running; i++)
            {
                if (_headers[i] == IntPtr.Zero) continue;
                WaveHeader hdr;
                try { hdr = Marshal.PtrToStructure<WaveHeader>(_headers[i]); }
                catch { continue; }
                // Not yet filled by the driver; it is still queued.
                if ((hdr.Flags & 1) == 0) continue; // bit 0 = WHDR_DONE

                gotSomething = true;
                // Clamped so a bad BytesRecorded can never copy past the 3200-byte buffer.
                int n = Math.Min(hdr.BytesRecorded, BufferBytes);
                // A muted or empty frame is still re-queued below so the ring never runs dry.
                if (n > 0 && !_paused)
                {
                    try { Marshal.Copy(hdr.DataPointer, frame, 0, n); OnFrame(frame, n); } catch { }
                }
                try
                {
                    hdr.Flags &= ~1;        // clear WHDR_DONE — required before re-queuing
                    hdr.BytesRecorded = 0;
                    Marshal.StructureToPtr(hdr, _headers[i], false);
                    waveInAddBuffer(_hwi, _headers[i], _hdrSize);
                }
                catch { }
            }

            // Nothing was ready; a short sleep avoids spinning a core between 100 ms frames.
            if (!gotSomething) Thread.Sleep(10);
        }
    }

    /// <summary>RMS level of a raw 16-bit PCM buffer — <paramref name="byteCount"/> bytes of real data.</summary>
    private static double Rms(byte[] bytes, int byteCount)
    {
        // long holds the square sum: up to 1600 samples × 32768² ≈ 1.7e12.
        long sum = 0;
        // Sample count; an odd trailing byte is ignored.
        int n = byteCount / 2;
        if (n == 0) return 0;
        for (int i = 0; i + 1 < byteCount; i += 2)
        {
            // Little-endian signed 16-bit sample.
            short s = (short)(bytes[i] | (bytes[i + 1] << 8));
            sum += (long)s * s;
        }
        return Math.Sqrt((double)sum / n);
    }

    private void OnFrame(byte[] bytes, int n)
    {
        double rms = Rms(bytes, n);
        // Frozen while speaking so the voice itself does not raise the ambient level.
        if (!_speaking) _ambientRms = _ambientRms * 0.95 + rms * 0.05; // adapt only in silence
        // 450 is a floor so near-silent rooms do not trigger on faint noise.
        double onThreshold = Math.Max(_ambientRms * 3.5, 450);

        // A full 3200-byte frame gives 100 ms.
        int frameMs = n * 1000 / BytesPerSecond;
        // Loud frame: starts or continues an utterance and resets the silence hangover.
        if (rms > onThreshold)
        {
            _speaking = true;
            _silenceMs = 0;
            AppendSamples(bytes, n);
        }
        else if (_speaking)
        {
            // Quiet frames during speech are kept so word gaps and trailing sound stay in the
            // clip.
            AppendSamples(bytes, n);
            _silenceMs += frameMs;
        }
        else return;

        // Includes the trailing quiet frames, e.g. 1.5 s of speech + 0.9 s hangover = 2400 ms.
        int uttMs = _samples.Count * 1000 / BytesPerSecond;
        bool voiceGap = _silenceMs >= SilenceMs;
        bool safetyCap = uttMs >= MaxUtteranceMs;

        if (!voiceGap && !safetyCap) return;

        var pcm = _samples.ToArray();
        _samples.Clear();
        _speaking = false;
        _silenceMs = 0;

        // Trailing hangover removed: 2400 − 900 = 1500 ms of speech, checked against 500.
        var speechMs = uttMs - (voiceGap ? SilenceMs : 0);
        // State is already reset, so the next frame starts a fresh utterance.
        if (speechMs < MinUtteranceMs) return; // too short — discard without emitting

        Transcribe(pcm);
    }

    /// <summary>
    /// Hands the clip to the speech-to-text service on a worker task, so the capture thread goes on
    /// draining the ring; the text heard is raised as a Message (none for a clip heard as nothing),
    /// a failure as an Error.
    /// </summary>
    internal void Transcribe(byte[] pcm)
    {
        Task.Run(async () =>
        {
            try
            {
                string text = (await Transcriber.TranscribeAsync(ToWav(pcm), AssistantForm.WhisperModel).ConfigureAwait(false)).Trim();
                if (text.Length > 0) Message?.Invoke(text);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex.Message);
            }
        });
    }

    /// <summary>The clip as a WAV file: the 44-byte header of the capture's format (16 kHz, 16-bit mono), then the samples.</summary>
    private static byte[] ToWav(byte[] pcm)
    {
        var wav = new byte[44 + pcm.Length];
        Encoding.ASCII.GetBytes(StringTable.WavRiffTag()).CopyTo(wav, 0);
        Encoding.ASCII.GetBytes(StringTable.WavWaveTag()).CopyTo(wav, 8);
        Encoding.ASCII.GetBytes("fmt ").CopyTo(wav, 12);
        BitConverter.GetBytes(16).CopyTo(wav, 16);                  // format chunk size
        BitConverter.GetBytes((short)1).CopyTo(wav, 20);            // WAVE_FORMAT_PCM
        BitConverter.GetBytes((short)1).CopyTo(wav, 22);            // mono
        BitConverter.GetBytes(SampleRate).CopyTo(wav, 24);
        BitConverter.GetBytes(BytesPerSecond).CopyTo(wav, 28);
        BitConverter.GetBytes((short)2).CopyTo(wav, 32);            // block align
        BitConverter.GetBytes((short)16).CopyTo(wav, 34);           // bits per sample
        Encoding.ASCII.GetBytes(StringTable.WavDataTag()).CopyTo(wav, 36);
        pcm.CopyTo(wav, 44);
        // The RIFF and data sizes are filled in from the buffer's length.
        AudioFormat.FixWavHeader(wav);
        return wav;
    }

    private void AppendSamples(byte[] bytes, int n)
    {
        for (int i = 0; i < n; i++) _samples.Add(bytes[i]);
    }

    /// <summary>
    /// Disposing while capturing stops the thread and frees the native buffers.
    /// </summary>
    public void Dispose() => Stop();
}
