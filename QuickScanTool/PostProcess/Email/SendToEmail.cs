using Microsoft.Win32;
using QuickScanToolResources.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace QuickScanToolPostProcess.Email
{
    /// <summary>
    /// Hands scanned files to the default mail client, another program, through Simple MAPI:
    /// MAPISendMail opens a new message of that client with the files attached.
    /// </summary>
    public class SendToEmail
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Where the files to attach are written; closing the main window removes it.
        /// </summary>
        public static readonly string TempDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalrovik\\Quick Scan\\TempData");

        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_USER_ABORT = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationId;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position = -1;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// True when the files cannot be attached now: no default mail client is set up (a final
        /// error, showErrorMessage true), or the client is running, which closing it solves.
        /// </summary>
        public bool CantAttach(out string errorText, out string errorMessageShow, out bool showErrorMessage, out string errorTitle)
        {
            errorTitle = Resource.MAIL_ERROR_TITLE;
            if (GetDefaultMailClientCommand() == null)
            {
                errorText = Resource.ERR_NO_DEFAULT_MAIL_CLIENT;
                errorMessageShow = Environment.NewLine + Resource.MAIL_SET_UP_CLIENT;
                showErrorMessage = true;
                return true;
            }
            showErrorMessage = false;
            if (GetMailClientProcesses().Length > 0)
            {
                errorText = Resource.ERR_MAIL_CLIENT_RUNNING;
                errorMessageShow = Environment.NewLine + Resource.CONFIRM_CLOSE_MAIL_CLIENT;
                return true;
            }
            errorText = "";
            errorMessageShow = "";
            return false;
        }

        public void CloseDefaultMailClient()
        {
            foreach (var process in GetMailClientProcesses())
            {
                process.CloseMainWindow();
                process.WaitForExit(10000);
            }
        }

        /// <summary>
        /// Opens a new message of the default mail client with the files attached; returns when
        /// the user has sent or closed it.
        /// </summary>
        public void Send(IList<string> files)
        {
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr buffer = Marshal.AllocHGlobal(size * files.Count);
            int result;
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    Marshal.StructureToPtr(new MapiFileDesc { PathName = files[i], FileName = Path.GetFileName(files[i]) }, buffer + i * size, false);
                }
                var message = new MapiMessage { Subject = Path.GetFileNameWithoutExtension(files[0]), FileCount = files.Count, Files = buffer };
                result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                for (int i = 0; i < files.Count; i++)
                {
                    Marshal.DestroyStructure(buffer + i * size, typeof(MapiFileDesc));
                }
                Marshal.FreeHGlobal(buffer);
            }
            log.Debug("MAPISendMail answered " + result);
            if (result != 0 && result != MAPI_USER_ABORT)
            {
                throw new IOException("MAPISendMail failed with " + result);
            }
        }

        /// <summary>
        /// The open command of the default mail client: the user's choice under Software\Clients\Mail
        /// first, then the machine's; null when none is set up.
        /// </summary>
        private static string GetDefaultMailClientCommand()
        {
            foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (var key = root.OpenSubKey(@"Software\Clients\Mail"))
                {
                    var name = key?.GetValue("") as string;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    using (var command = key.OpenSubKey(name + @"\shell\open\command") ?? Registry.LocalMachine.OpenSubKey(@"Software\Clients\Mail\" + name + @"\shell\open\command"))
                    {
                        return command?.GetValue("") as string ?? "";
                    }
                }
            }
            return null;
        }

        private static Process[] GetMailClientProcesses()
        {
            var command = GetDefaultMailClientCommand();
            if (string.IsNullOrEmpty(command))
            {
                return new Process[0];
            }
            // The program is the command's first part, up to ".exe".
            var program = command.TrimStart('"');
            int end = program.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return Process.GetProcessesByName(Path.GetFileName(end < 0 ? program : program.Substring(0, end)));
        }
    }
}
