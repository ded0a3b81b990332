/*
 * Tests the launcher's logger, its Initialize step and Main's usage output, all through state the
 * whole process shares: the settings key under HKEY_CURRENT_USER, Logger2's single configuration,
 * the environment and the console. WriteSettings fills five values of the settings key, with the
 * pipe name, path and port already AES-encrypted. Each test points the log at a fresh folder, so
 * the log it reads holds only its own lines.
 */
using System;
using System.IO;
using System.Reflection;
using App.Strings;
using deeplink_launcher.crypto;
using RegistryStorage;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherTests
    {
        internal static readonly string SettingsKey = string.Format(StringPool.Text40(), StringPool.Text39());

        [Fact]
        public void LoggerWritesItsFileAtTheChosenLevelAndDropsLowerLevels()
        {
            string folder = LogFiles.NewFolder();

            // With Warning as the level, Warning and Error are kept and Information is dropped.
            // The "sub" folder does not exist yet, so Configure has to create it.
            Assert.True(Logger2.Configure(Logger2.LogLevel.Warning, Path.Combine(folder, "sub", "launcher.log")));
            Logger2.LogInformation("dropped-information");
            Logger2.LogWarning("kept-warning");
            Logger2.LogError("kept-error");

            // ReadAll reads every file in the folder, so the test does not depend on the file name
            // the logger picks.
            string log = LogFiles.ReadAll(Path.Combine(folder, "sub"));
            Assert.Contains("kept-warning", log);
            Assert.Contains("kept-error", log);
            Assert.DoesNotContain("dropped-information", log);

            // A plain file name, with no folder part, logs into the current folder.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.True(Logger2.Configure(Logger2.LogLevel.Warning, "launcher.log"));
                Logger2.LogWarning("kept-in-current-folder");
            }
            finally
            {
                // The working folder is shared by the whole test process, so it is put back even
                // when Configure throws.
                Environment.CurrentDirectory = current;
            }
            Assert.Contains("kept-in-current-folder", LogFiles.ReadAll(folder));
        }

        [Fact]
        public void InitializeReadsTheSettingsAndLogsIntoTheExpandedLogFolder()
        {
            string folder = LogFiles.NewFolder();
            Environment.SetEnvironmentVariable("LAUNCHER_TEST_LOGS", folder);
            // The log path is stored unexpanded, as %LAUNCHER_TEST_LOGS%. The test passes only if
            // Initialize expands the variable, because the log is looked for in the folder the
            // variable names.
            WriteSettings("%LAUNCHER_TEST_LOGS%", Crypto.AESEncrypt256("pipe"), Crypto.AESEncrypt256("/middleware"), Crypto.AESEncrypt256("8080"));

            Assert.True(new RegistryStorage.Launcher().Initialize());
            Assert.Contains(StringPool.Text11(), LogFiles.ReadAll(folder));
        }

        [Fact]
        public void InitializeFailsAndLogsWhenAnEncryptedValueIsMissing()
        {
            string folder = LogFiles.NewFolder();
            // The encrypted port value is empty, so Initialize must return false and log Text10().
            WriteSettings(folder, Crypto.AESEncrypt256("pipe"), Crypto.AESEncrypt256("/middleware"), string.Empty);

            Assert.False(new RegistryStorage.Launcher().Initialize());
            Assert.Contains(StringPool.Text10(), LogFiles.ReadAll(folder));
        }

        [Fact]
        public void MainWithNoArgumentsPrintsTheUsage()
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main is not public, so reflection needs NonPublic | Static to find it. With an
                // empty argument array, the only output, apart from surrounding white space, must
                // be Text41().
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Equal(StringPool.Text41(), output.ToString().Trim());
        }

        private static void WriteSettings(string logPath, string pipeName, string middlewarePath, string middlewarePort)
        {
            // Text00 is stored as the integer 1; the other values are stored as text.
            Assert.True(RegistryValueStore.SetRegistryValue(SettingsKey, StringPool.Text00(), 1, true));
            Assert.True(RegistryValueStore.SetRegistryValue(SettingsKey, StringPool.Text01(), logPath, true));
            Assert.True(RegistryValueStore.SetRegistryValue(SettingsKey, StringPool.Text07(), pipeName, true));
            Assert.True(RegistryValueStore.SetRegistryValue(SettingsKey, StringPool.Text08(), middlewarePath, true));
            Assert.True(RegistryValueStore.SetRegistryValue(SettingsKey, StringPool.Text09(), middlewarePort, true));
        }
    }
}
