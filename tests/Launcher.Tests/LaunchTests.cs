using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using App.Strings;
using deeplink_launcher.crypto;
using Newtonsoft.Json.Linq;
using RegistryStorage;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The starts, settings, connect, login, licence and launch against the client stand-in of
    /// stubs/ClientStandIn. No test waits on a message box: where the launcher shows one, the X
    /// display is taken away first, so that Windows Forms fails to start (for the rest of the
    /// process) and the launcher logs that instead.
    /// </summary>
    public class LaunchTests
    {
        private const string MiddlewarePath = "/middleware";
        private const string MiddlewarePort = "8080";
        /// <summary>
        /// The process id keeps this pipe name apart from that of another test run on the same
        /// machine.
        /// </summary>
        private static readonly string PipeName = "launcher-tests-" + Process.GetCurrentProcess().Id;
        private static readonly ClientStandIn.ClientStandIn StandIn = StartStandIn();

        private static ClientStandIn.ClientStandIn StartStandIn()
        {
            // Only device D1 with password pw gets the done event; any other id or password gets
            // the failure event.
            var standIn = new ClientStandIn.ClientStandIn(PipeName, MiddlewarePath, MiddlewarePort, new[] { "D1=pw" });
            new Thread(standIn.Serve) { IsBackground = true }.Start();
            return standIn;
        }

        [Fact]
        public void AuthenticateAndLaunchLogsInAndStopsAtTheLicenceCheck()
        {
            string log = AuthenticateAndLaunch(null);

            Assert.Contains(StringPool.Text18(), log);
            // The log must hold Text14() followed by the formatted status (1 here) and must not
            // hold Text21().
            Assert.Contains(StringPool.Text14() + string.Format(StringPool.Text20(), ClientStandIn.ClientStandIn.LicenseStatus), log);
            Assert.DoesNotContain(StringPool.Text21(), log);
        }

        [Fact]
        public void AuthenticateAndLaunchWithAWrongMiddlewarePortStopsAtLogin()
        {
            string log = AuthenticateAndLaunch(Crypto.AESEncrypt256("9999"));

            Assert.Contains(StringPool.Text17(), log);
            Assert.DoesNotContain(StringPool.Text18(), log);
        }

        [Fact]
        public void BehindTheLicenceCheckALaunchEndsWithTheDoneEvent()
        {
            Assert.Equal(new[] { 1, 3 }, LaunchEvents("D1", "pw", out _));
        }

        [Fact]
        public void AWrongPasswordEndsWithTheFailureEvent()
        {
            Assert.Equal(new[] { 1, 0 }, LaunchEvents("D1", "wrong", out string lastMessage));
            Assert.Contains(StringPool.Text31(), lastMessage);
        }

        [Fact]
        public void LicenceAndLaunchAreRefusedBeforeLoginAndALaunchNeedsADeviceId()
        {
            var session = new ServerSession();
            int status = -1;
            Assert.True(session.ConnectPipe(PipeName));

            Assert.False(session.GetLicenseStatus(ref status));
            Assert.False(session.RequestLaunchToken("D1", "pw", false, out _));

            Assert.True(session.Login(MiddlewarePath, MiddlewarePort));
            Assert.False(session.RequestLaunchToken(string.Empty, "pw", false, out _));
            Assert.True(session.GetLicenseStatus(ref status));
            Assert.True(status < 3);
            session.Disconnect();
        }

        [Theory]
        [InlineData(false, "text42://open?Text43=D1&Text44=pw&Text45=true")]
        [InlineData(true, "text42://open?Text43=D1")]
        [InlineData(false, "-i", "D1", "-p", "pw", "-f")]
        [InlineData(true, "-i", "D1", "--bogus")]
        public void MainStartsFromADeepLinkOrSwitchesAndBadOnesPrintTheHelp(bool printsHelp, params string[] args)
        {
            string home = LogFiles.NewFolder();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string pipeName = "launcher-main-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            using (Process standIn = Start(home, Path.Combine(folder, "ClientStandIn.exe"), pipeName, MiddlewarePath, MiddlewarePort, "D1=pw"))
            {
                try
                {
                    standIn.StandardOutput.ReadLine();
                    Process launcher = Start(home, Path.Combine(folder, "RegistryStorage.exe"), args);
                    // Reads all of standard error before WaitForExit, so a full pipe buffer cannot
                    // block the launcher while the test waits on it.
                    string errors = launcher.StandardError.ReadToEnd();
                    launcher.WaitForExit();

                    // Help output is recognised by the text device_id, which the usage text
                    // contains and a normal run does not print.
                    Assert.Equal(printsHelp, errors.Contains("device_id"));
                    // Both processes run with HOME set to home, so the log lands under
                    // home/.config in the folder named by Text02 formatted with Text39. Every
                    // case, including the ones that print help, must log the refused licence
                    // status.
                    string log = LogFiles.ReadAll(Path.Combine(home, ".config", string.Format(StringPool.Text02(), StringPool.Text39())));
                    Assert.Contains(StringPool.Text14() + string.Format(StringPool.Text20(), ClientStandIn.ClientStandIn.LicenseStatus), log);
                }
                finally
                {
                    if (!standIn.HasExited)
                    {
                        standIn.Kill();
                    }
                }
            }
        }

        /// <summary>Launcher.Initialize and AuthenticateAndLaunch with the stand-in's settings; returns the log.</summary>
        private static string AuthenticateAndLaunch(string middlewarePortSetting)
        {
            string folder = LogFiles.NewFolder();
            StandIn.WriteLauncherSettings();
            // Points the log folder at a new empty folder, so that ReadAll returns only this run's
            // log.
            RegistryValueStore.SetRegistryValue(LauncherTests.SettingsKey, StringPool.Text01(), folder, true);
            if (middlewarePortSetting != null)
            {
                RegistryValueStore.SetRegistryValue(LauncherTests.SettingsKey, StringPool.Text09(), middlewarePortSetting, true);
            }

            string display = Environment.GetEnvironmentVariable("DISPLAY");
            // With no DISPLAY, the message box cannot be shown and the launcher logs instead. The
            // finally block restores the variable even when an assertion fails.
            Environment.SetEnvironmentVariable("DISPLAY", null);
            try
            {
                var launcher = new RegistryStorage.Launcher();
                Assert.True(launcher.Initialize());
                // Returns false because the licence is refused, or, with the wrong port, because
                // the login is.
                Assert.False(launcher.AuthenticateAndLaunch("D1", "pw"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DISPLAY", display);
            }

            return LogFiles.ReadAll(folder);
        }

        /// <summary>ServerSession's steps as AuthenticateAndLaunch joins them after the licence check.</summary>
        private static List<int> LaunchEvents(string deviceId, string password, out string lastMessage)
        {
            var session = new ServerSession();
            var codes = new List<int>();
            lastMessage = null;
            Assert.True(session.ConnectPipe(PipeName));
            Assert.True(session.Login(MiddlewarePath, MiddlewarePort));
            Assert.True(session.RequestLaunchToken(deviceId, password, true, out string token));
            Assert.True(session.ConnectEventPipe(token));

            string strEvent = string.Empty;
            while (codes.Count == 0 || (codes[codes.Count - 1] != 3 && codes[codes.Count - 1] != 0))
            {
                Assert.True(session.ReceiveEvent(ref strEvent));
                JObject jEvent = JObject.Parse(strEvent);
                Assert.Equal(StringPool.Text27(), jEvent[StringPool.Text25()].ToString());
                codes.Add(jEvent[StringPool.Text28()][StringPool.Text29()].ToObject<int>());
                lastMessage = jEvent[StringPool.Text28()][StringPool.Text30()].ToString();
            }

            session.DisconnectEventPipe();
            session.Disconnect();
            return codes;
        }

        /// <summary>A mono process with its own HOME (registry and application data) and no X display.</summary>
        private static Process Start(string home, string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes, so the & and ? of a deep link reach the
            // program inside a single argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // A new HOME gives the child its own Mono registry and application data folder.
            // Removing XDG_CONFIG_HOME and MONO_REGISTRY_PATH leaves HOME as the only base for
            // both, and removing DISPLAY leaves no X display.
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("DISPLAY");
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            info.EnvironmentVariables.Remove("MONO_REGISTRY_PATH");
            return Process.Start(info);
        }
    }
}
