/*
 * Runs Autorun.StartAutorun end to end against a temporary media folder and a temporary HKLM key,
 * each named with a fresh GUID. The constructor makes the media folder the working directory and
 * writes setup.sh and game.sh. Each test writes Autorun.ini, may add registry values, then calls
 * Run with one answer for each prompt it expects. Run returns the callback's calls as strings, and
 * the .ran files show which script ran and in which folder. Dispose restores the working directory
 * and deletes the folder and the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AutorunBL;
using Microsoft.Win32;
using Xunit;

namespace Autorun.Tests
{
    /// <summary>
    /// Runs the autorun on a media folder of its own, with the callback in the window's part: it
    /// records each call and answers prompts from a list. xunit runs the tests of one class one
    /// at a time, which the working directory needs.
    /// </summary>
    public class AutorunTests : IDisposable
    {
        /// <summary>
        /// What StartProgram sends before it starts a program, in the same format as Run's strings;
        /// HIDDEN follows only a start that succeeded.
        /// </summary>
        private const string WAIT = "WINDOW_WAIT WINDOW_MODAL NO_BUTTONS 0";
        private const string HIDDEN = "WINDOW_WAIT WINDOW_MODAL_NO_DISPLAY NO_BUTTONS 0";
        private readonly string m_sOldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name stays a single path
        /// segment.
        /// </summary>
        private readonly string m_sMedia = Path.Combine(Path.GetTempPath(), "AutorunTests" + Guid.NewGuid().ToString("N"));
        private readonly string m_sInstall;
        private readonly string m_sRegistryKey = @"SOFTWARE\AutorunTests" + Guid.NewGuid().ToString("N");

        public AutorunTests()
        {
            m_sInstall = Path.Combine(m_sMedia, "Program");
            Directory.CreateDirectory(m_sInstall);
            // StartAutorun takes the media from the working directory, so this must happen before
            // any Run.
            Directory.SetCurrentDirectory(m_sMedia);
            WriteScript(m_sMedia, "setup.sh");
            WriteScript(m_sInstall, "game.sh");
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_sOldDirectory);
            // The recursive delete also removes the Program folder, Autorun.ini and the .ran
            // files.
            Directory.Delete(m_sMedia, true);
            // With false, a key that was never created raises no exception, as in the tests that
            // never install.
            Registry.LocalMachine.DeleteSubKeyTree(m_sRegistryKey, false);
        }

        [Fact]
        public void InvalidMediaAsksAgainOnOkAndEndsOnCancel()
        {
            // The first answer writes a valid ini and returns 1, so the loop reads the media again
            // and reaches WINDOW_MSG_0; the second answer, 2, cancels it.
            Assert.Equal(new[] { "WINDOW_MSG_DVD_NOT_VALID WINDOW_PROMPT OK_CANCEL 0", "WINDOW_MSG_0 WINDOW_PROMPT OK_CANCEL 0" },
                Run(() => { WriteIni(); return 1; }, () => 2));
            File.Delete("Autorun.ini");
            Assert.Equal(new[] { "WINDOW_MSG_DVD_NOT_VALID WINDOW_PROMPT OK_CANCEL 0" }, Run(() => 2));
        }

        [Fact]
        public void OtherDiscAsksForDiscOneAndReadsTheMediaAgain()
        {
            // Disc=2 fails the disc-one check, so the prompt is sent with disc number 1.
            WriteIni("Disc=2");
            Assert.Equal(new[] { "WINDOW_DISC_PROMPT WINDOW_PROMPT OK_CANCEL 1", "WINDOW_MSG_0 WINDOW_PROMPT OK_CANCEL 0" },
                Run(() => { WriteIni(); return 1; }, () => 2));
            WriteIni("Disc=3");
            Assert.Equal(new[] { "WINDOW_DISC_PROMPT WINDOW_PROMPT OK_CANCEL 1" }, Run(() => 2));
        }

        [Fact]
        public void OlderOSEndsAfterTheMismatch()
        {
            // No OS version reaches 999.0, so the run ends at the mismatch, before the registry is
            // read.
            WriteIni("MinOS=999.0");
            Assert.Equal(new[] { "WINDOW_OS_MISMATCH WINDOW_PROMPT YOK 0" }, Run(() => 1));
            Assert.False(File.Exists("setup.sh.ran"));
        }

        [Fact]
        public void NotInstalledStartsTheSetupOnOkOnly()
        {
            WriteIni();
            Assert.Equal(new[] { "WINDOW_MSG_0 WINDOW_PROMPT OK_CANCEL 0" }, Run(() => 2));
            Assert.False(File.Exists("setup.sh.ran"));
            // A key without InstallPath counts as not installed.
            Registry.LocalMachine.CreateSubKey(m_sRegistryKey).SetValue("Version", "1.10");
            // The .ran file holding the media path shows that setup ran with the media folder as
            // its working directory.
            Assert.Equal(new[] { "WINDOW_MSG_0 WINDOW_PROMPT OK_CANCEL 0", WAIT, HIDDEN }, Run(() => 1));
            Assert.Equal(m_sMedia, File.ReadAllText("setup.sh.ran").Trim());
        }

        [Fact]
        public void OlderVersionOffersTheUpgrade()
        {
            // 1.9 is below 1.10 as a version, though not as text.
            WriteIni();
            Install("1.9");
            // Yes starts the setup and returns before the play prompt is shown.
            Assert.Equal(new[] { "WINDOW_VC_UPGRADE_PROMPT WINDOW_PROMPT YES_NO 0", WAIT, HIDDEN }, Run(() => 1));
            Assert.Equal(m_sMedia, File.ReadAllText("setup.sh.ran").Trim());
            // No falls through to WINDOW_MSG_1, and OK starts the game with the install folder as
            // its working directory.
            Assert.Equal(new[] { "WINDOW_VC_UPGRADE_PROMPT WINDOW_PROMPT YES_NO 0", "WINDOW_MSG_1 WINDOW_PROMPT OK_CANCEL 0", WAIT, HIDDEN },
                Run(() => 2, () => 1));
            Assert.Equal(m_sInstall, File.ReadAllText("game.sh.ran").Trim());
        }

        [Fact]
        public void InstalledStartsTheGameInItsFolderOnOkOnly()
        {
            WriteIni();
            Install("1.10");
            Assert.Equal(new[] { "WINDOW_MSG_1 WINDOW_PROMPT OK_CANCEL 0" }, Run(() => 2));
            Assert.False(File.Exists("game.sh.ran"));
            Assert.Equal(new[] { "WINDOW_MSG_1 WINDOW_PROMPT OK_CANCEL 0", WAIT, HIDDEN }, Run(() => 1));
            Assert.Equal(m_sInstall, File.ReadAllText("game.sh.ran").Trim());
            Assert.False(File.Exists("setup.sh.ran"));
        }

        [Fact]
        public void ProgramThatCannotStartShowsTheFailure()
        {
            // Process.Start throws for the missing file, so WAIT appears but HIDDEN does not, and
            // the failure prompt takes the second answer.
            WriteIni("Setup=missing.sh");
            Assert.Equal(new[] { "WINDOW_MSG_0 WINDOW_PROMPT OK_CANCEL 0", WAIT, "WINDOW_FAILED_START WINDOW_PROMPT YOK 0" },
                Run(() => 1, () => 1));
        }

        /// <summary>
        /// Runs the autorun to its end; returns the callback's calls in order.
        /// </summary>
        private List<string> Run(params Func<int>[] oAnswers)
        {
            List<string> oCalls = new List<string>();
            Queue<Func<int>> oQueue = new Queue<Func<int>>(oAnswers);
            new AutorunBL.Autorun((iMessage, iType, iButtons, iDiscNum) =>
            {
                // Enum values print their member names, which is what the expected strings match.
                oCalls.Add(iMessage + " " + iType + " " + iButtons + " " + iDiscNum);
                // Non-prompt calls get 0 and use up no answer.
                if (iType != WindowType.WINDOW_PROMPT)
                    return 0;
                Assert.NotEqual(WindowButtons.NO_BUTTONS, iButtons);
                // Dequeue throws when the autorun prompts more times than answers were given,
                // which fails the test.
                return oQueue.Dequeue()();
            }).StartAutorun();
            // Every answer must have been used, so a run that stopped early fails too.
            Assert.Empty(oQueue);
            return oCalls;
        }

        /// <summary>
        /// Writes the media's Autorun.ini, with the given lines in place of the defaults.
        /// </summary>
        private void WriteIni(params string[] oLines)
        {
            Dictionary<string, string> oIni = new Dictionary<string, string>
            {
                { "RegistryKey", m_sRegistryKey }, { "Version", "1.10" }, { "Disc", "1" },
                { "Setup", "setup.sh" }, { "Game", "game.sh" }, { "MinOS", "1.0" }
            };
            foreach (string sLine in oLines)
                oIni[sLine.Split('=')[0]] = sLine.Split('=')[1];
            List<string> oText = new List<string>();
            foreach (KeyValuePair<string, string> oPair in oIni)
                oText.Add(oPair.Key + "=" + oPair.Value);
            File.WriteAllLines(Path.Combine(m_sMedia, "Autorun.ini"), oText);
        }

        private void Install(string sVersion)
        {
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(m_sRegistryKey))
            {
                // The install folder is the Program folder under the media, where game.sh was
                // written.
                oKey.SetValue("InstallPath", m_sInstall);
                oKey.SetValue("Version", sVersion);
            }
        }

        /// <summary>
        /// A program that writes the folder it runs in to NAME.ran in the media.
        /// </summary>
        private void WriteScript(string sFolder, string sName)
        {
            string sPath = Path.Combine(sFolder, sName);
            // The .ran path is fixed in the media folder, so pwd records the working directory
            // StartProgram set; the quotes allow spaces in the temp path.
            File.WriteAllText(sPath, "#!/bin/sh\npwd > '" + Path.Combine(m_sMedia, sName) + ".ran'\n");
            ProcessStartInfo oStartInfo = new ProcessStartInfo("chmod", "+x '" + sPath + "'");
            oStartInfo.UseShellExecute = false;
            // Waiting for chmod makes the script executable before any test starts it.
            Process.Start(oStartInfo).WaitForExit();
        }
    }
}
