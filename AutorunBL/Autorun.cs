using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace AutorunBL
{
    /// <summary>
    /// The step the window is asked to show; each has its own text in every language.
    /// </summary>
    public enum WindowMessage
    {
        WINDOW_MSG_0,
        WINDOW_MSG_0_USB,
        WINDOW_MSG_1,
        WINDOW_MSG_1_USB,
        WINDOW_DISC_PROMPT,
        WINDOW_MSG_DVD_NOT_VALID,
        WINDOW_MSG_DVD_NOT_VALID_USB,
        WINDOW_FAILED_START,
        WINDOW_OS_MISMATCH,
        WINDOW_VC_UPGRADE_PROMPT,
        WINDOW_WAIT
    }

    /// <summary>
    /// WINDOW_MODAL and WINDOW_MODAL_NO_DISPLAY return 0 at once (NO_DISPLAY hides the window);
    /// WINDOW_PROMPT waits for a click and returns 1 for button1, 2 for button2.
    /// </summary>
    public enum WindowType
    {
        WINDOW_MODAL,
        WINDOW_MODAL_NO_DISPLAY,
        WINDOW_PROMPT
    }

    /// <summary>
    /// The window gives Yes/No captions to YES_NO alone, OK/Cancel to the others.
    /// </summary>
    public enum WindowButtons
    {
        NO_BUTTONS = 0,
        YOK = 1,
        OK_CANCEL = 2,
        YES_NO = 3
    }

    /// <summary>
    /// Shows a step in the window; returns 1 for button1 (OK or Yes), 2 for button2, 0 when it
    /// does not wait.
    /// </summary>
    public delegate int WindowCallback(WindowMessage iMessage, WindowType iType, WindowButtons iButtons, int iDiscNum);

    /// <summary>
    /// The autorun's steps, run from the media in the working directory: checks the media and the
    /// OS, then offers to install, upgrade or play, and starts the chosen program.
    /// </summary>
    public class Autorun
    {
        private const int BUTTON1 = 1;
        private WindowCallback m_Callback;

        public Autorun(WindowCallback oCallback)
        {
            m_Callback = oCallback;
        }

        /// <summary>
        /// Runs the steps on the caller's thread and returns when the autorun ends, after the
        /// started program exits.
        /// </summary>
        public void StartAutorun()
        {
            string sMedia = Directory.GetCurrentDirectory();
            bool bUsb = new DriveInfo(Path.GetPathRoot(sMedia)).DriveType == DriveType.Removable;
            Dictionary<string, string> oIni;
            while (true)
            {
                oIni = ReadIni(Path.Combine(sMedia, "Autorun.ini"));
                int iDisc = 0;
                if (oIni == null)
                {
                    if (Prompt(bUsb ? WindowMessage.WINDOW_MSG_DVD_NOT_VALID_USB : WindowMessage.WINDOW_MSG_DVD_NOT_VALID, WindowButtons.OK_CANCEL, 0) != BUTTON1)
                        return;
                }
                else if (!int.TryParse(oIni["Disc"], out iDisc) || iDisc != 1)
                {
                    if (Prompt(WindowMessage.WINDOW_DISC_PROMPT, WindowButtons.OK_CANCEL, 1) != BUTTON1)
                        return;
                }
                else
                    break;
            }

            if (Environment.OSVersion.Version < new Version(oIni["MinOS"]))
            {
                Prompt(WindowMessage.WINDOW_OS_MISMATCH, WindowButtons.YOK, 0);
                return;
            }

            string sInstallPath = null;
            string sInstalledVersion = null;
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(oIni["RegistryKey"]))
            {
                if (oKey != null)
                {
                    sInstallPath = oKey.GetValue("InstallPath") as string;
                    sInstalledVersion = oKey.GetValue("Version") as string;
                }
            }

            string sSetup = Path.Combine(sMedia, oIni["Setup"]);
            if (sInstallPath == null)
            {
                if (Prompt(bUsb ? WindowMessage.WINDOW_MSG_0_USB : WindowMessage.WINDOW_MSG_0, WindowButtons.OK_CANCEL, 0) == BUTTON1)
                    StartProgram(sSetup, sMedia);
                return;
            }

            if (sInstalledVersion != null && new Version(sInstalledVersion) < new Version(oIni["Version"])
                && Prompt(WindowMessage.WINDOW_VC_UPGRADE_PROMPT, WindowButtons.YES_NO, 0) == BUTTON1)
            {
                StartProgram(sSetup, sMedia);
                return;
            }

            if (Prompt(bUsb ? WindowMessage.WINDOW_MSG_1_USB : WindowMessage.WINDOW_MSG_1, WindowButtons.OK_CANCEL, 0) == BUTTON1)
                StartProgram(Path.Combine(sInstallPath, oIni["Game"]), sInstallPath);
        }

        /// <summary>
        /// Reads the Key=Value lines of Autorun.ini; null when the media has none.
        /// </summary>
        private static Dictionary<string, string> ReadIni(string sPath)
        {
            if (!File.Exists(sPath))
                return null;

            Dictionary<string, string> oIni = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sLine in File.ReadAllLines(sPath))
            {
                int iPos = sLine.IndexOf('=');
                if (iPos > 0)
                    oIni[sLine.Substring(0, iPos).Trim()] = sLine.Substring(iPos + 1).Trim();
            }
            return oIni;
        }

        /// <summary>
        /// Asks with WINDOW_PROMPT; returns the button clicked.
        /// </summary>
        private int Prompt(WindowMessage iMessage, WindowButtons iButtons, int iDiscNum)
        {
            return m_Callback(iMessage, WindowType.WINDOW_PROMPT, iButtons, iDiscNum);
        }

        /// <summary>
        /// Starts the program in the given folder and waits for it to exit, with the window hidden
        /// but still there, so AutoPlay stays blocked.
        /// </summary>
        private void StartProgram(string sFile, string sFolder)
        {
            m_Callback(WindowMessage.WINDOW_WAIT, WindowType.WINDOW_MODAL, WindowButtons.NO_BUTTONS, 0);
            Process oProcess;
            try
            {
                ProcessStartInfo oStartInfo = new ProcessStartInfo(sFile);
                oStartInfo.WorkingDirectory = sFolder;
                oProcess = Process.Start(oStartInfo);
            }
            catch (Exception)
            {
                Prompt(WindowMessage.WINDOW_FAILED_START, WindowButtons.YOK, 0);
                return;
            }

            m_Callback(WindowMessage.WINDOW_WAIT, WindowType.WINDOW_MODAL_NO_DISPLAY, WindowButtons.NO_BUTTONS, 0);
            // A shell start that hands the file to a running program gives no process to wait for.
            if (oProcess != null)
                oProcess.WaitForExit();
        }
    }
}
