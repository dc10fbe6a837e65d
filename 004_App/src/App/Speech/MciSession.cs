/*
 * Drives an MCI recording through winmm command strings under one alias taken from the string
 * table. Open sends three commands in order and sets the opened flag only when all three succeed.
 * Close sends stop and save to the session's temporary WAV path, and always sends close. Dispose
 * closes a session that is still open and then deletes that file, so FilePath must be read before
 * Dispose.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using App.Strings;

namespace App.Speech
{
    internal sealed partial class MciSession : IDisposable
    {
        private readonly string alias;
        /// <summary>
        /// Open returns early while this is set, and Dispose calls Close only when it is set.
        /// </summary>
        private bool opened;

        [DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Unicode)]
        private static extern int MciSendString(string command, StringBuilder? returnString, int returnLength, IntPtr callback);

        public string? FilePath { get; private set; }

        /// <summary>A session records under the recorder's alias into its own temporary WAV file.</summary>
        public MciSession()
        {
            alias = StringTable.MciRecordAlias();
            FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + StringTable.WavExtension());
        }

        /// <summary>Sends one MCI command; a non-zero result is thrown with winmm's text for it.</summary>
        private void SendCommand(string command)
        {
            int result = MciSendString(command, null, 0, IntPtr.Zero);
            if (result != 0)
            {
                throw new InvalidOperationException(MmResults.GetErrorText(result));
            }
        }

        /// <summary>Ends the recording: what was recorded is saved to FilePath before the alias is closed.</summary>
        public void Close()
        {
            // Cleared before any command is sent, so a Close that throws is not run again by
            // Dispose.
            opened = false;
            try
            {
                SendCommand(StringTable.MciStopCommand() + alias);
                SendCommand(StringTable.MciSaveCommand() + alias + " \"" + FilePath + "\"");
            }
            finally
            {
                // Sent even when stop or save throws, so the alias is released. An error here
                // replaces the earlier one.
                SendCommand(StringTable.MciCloseCommand() + alias);
            }
        }

        public void Open()
        {
            if (opened)
            {
                return;
            }

            SendCommand(StringTable.MciPrepareCommand() + alias);
            try
            {
                SendCommand(StringTable.MciOpenCommand() + alias + StringTable.MciOpenOptions());
                SendCommand(StringTable.MciStartCommand() + alias);
                opened = true;
            }
            catch
            {
                // Sent directly rather than through SendCommand, so a failure while closing cannot
                // replace the exception being rethrown.
                MciSendString(StringTable.MciCloseCommand() + alias, null, 0, IntPtr.Zero);
                throw;
            }
        }

        public static void DeleteFile(string? path)
        {
            try
            {
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            if (opened)
            {
                try
                {
                    Close();
                }
                catch
                {
                }
            }
            // Runs whether or not anything was recorded, so the file's contents are gone after
            // Dispose.
            DeleteFile(FilePath);
        }
    }
}
