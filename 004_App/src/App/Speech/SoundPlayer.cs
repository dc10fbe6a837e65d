using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using App.Strings;

namespace App.Speech
{
    internal static partial class SoundPlayer
    {
        // SND_FILENAME | SND_NODEFAULT | SND_ASYNC
        private const uint PlayFlags = 0x00020003;

        private static string? currentAlias;

        // Opening a file under an alias and playing it to the end are the speech issue's job (22);
        // until then they are declared so Play compiles.
        private static (string, int)? Prepare(string path, string? what) => throw new NotImplementedException();

        private static Task PlayToEndAsync(string path, (string, int) session) => throw new NotImplementedException();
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
