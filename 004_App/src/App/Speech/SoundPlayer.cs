using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace App.Speech
{
    internal static partial class SoundPlayer
    {
        // SND_FILENAME | SND_NODEFAULT | SND_ASYNC
        private const uint PlayFlags = 0x00020003;

        private static string? currentAlias;
        private static int aliasCount;

        /// <summary>
        /// Closes the sound still open, then opens the file under a new alias, reads its length (in
        /// milliseconds, MCI's default time format) and starts it: the alias and the length are the
        /// session that PlayToEndAsync waits out. When MCI cannot open or play the file, the failure
        /// is logged with what was to be played and PlaySound plays the file without a session.
        /// </summary>
        private static (string, int)? Prepare(string path, string? what)
        {
            if (currentAlias != null)
            {
                SendCommand(StringTable.MciStopCommand() + currentAlias);
                SendCommand(StringTable.MciCloseCommand() + currentAlias);
                currentAlias = null;
            }

            string alias = StringTable.MciPlayAlias() + Interlocked.Increment(ref aliasCount).ToString(CultureInfo.InvariantCulture);
            string? error = SendCommand(StringTable.MciOpenFileCommand() + "\"" + path + "\" " + StringTable.MciAliasOption() + alias);
            if (error == null)
            {
                var length = new StringBuilder(32);
                MciSendString(StringTable.MciStatusCommand() + alias + StringTable.MciLengthOption(), length, length.Capacity, IntPtr.Zero);
                error = SendCommand(StringTable.MciPlayCommand() + alias);
                if (error == null)
                {
                    currentAlias = alias;
                    int.TryParse(length.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int ms);
                    return (alias, ms);
                }
                SendCommand(StringTable.MciCloseCommand() + alias);
            }

            LogWriter.LogError(StringTable.SpeechLogSource(), (what ?? path) + StringTable.GetString126() + error);
            PlaySound(path, IntPtr.Zero, PlayFlags);
            return null;
        }

        /// <summary>
        /// Waits out the sound's length, with a little time for the device, then closes its alias and
        /// deletes the file.
        /// </summary>
        private static async Task PlayToEndAsync(string path, (string, int) session)
        {
            await Task.Delay(session.Item2 + 250).ConfigureAwait(false);
            CloseAlias(session.Item1, path);
        }
        private static readonly object sync = new object();

        [DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Unicode)]
        private static extern int MciSendString(string command, StringBuilder? returnString, int returnLength, IntPtr callback);

        [DllImport("winmm.dll", EntryPoint = "PlaySound", CharSet = CharSet.Unicode)]
        private static extern bool PlaySound(string? sound, IntPtr module, uint flags);

        private static string? SendCommand(string command)
        {
            int result = MciSendString(command, null, 0, IntPtr.Zero);
            if (result != 0)
            {
                return MmResults.GetErrorText(result);
            }
            return null;
        }

        /// <summary>
        /// Only closes the alias if it is still current, so a newer playback started meanwhile is
        /// not closed; the file is deleted either way.
        /// </summary>
        private static void CloseAlias(string alias, string file)
        {
            lock (sync)
            {
                if (currentAlias == alias)
                {
                    MciSendString(StringTable.MciCloseCommand() + alias, null, 0, IntPtr.Zero);
                    currentAlias = null;
                }
            }
            MciSession.DeleteFile(file);
        }

        /// <summary>
        /// Preparation runs under the lock; playback to the end runs on a background task so the
        /// caller is not blocked. A null result means nothing to play.
        /// </summary>
        public static void Play(string path, string? what = null)
        {
            (string, int)? prepared;
            lock (sync)
            {
                prepared = Prepare(path, what);
            }

            if (!prepared.HasValue)
            {
                return;
            }

            (string, int) session = prepared.Value;
            Task.Run(() => PlayToEndAsync(path, session));
        }

        /// <summary>
        /// Stops any PlaySound sound first, then the current MCI alias. The alias field is read and
        /// cleared without taking sync.
        /// </summary>
        public static void Stop()
        {
            PlaySound(null, IntPtr.Zero, PlayFlags);
            if (currentAlias == null)
            {
                return;
            }

            MciSendString(StringTable.MciStopCommand() + currentAlias, null, 0, IntPtr.Zero);
            MciSendString(StringTable.MciCloseCommand() + currentAlias, null, 0, IntPtr.Zero);
            currentAlias = null;
        }
    }
}
