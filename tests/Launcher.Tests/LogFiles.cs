using System;
using System.IO;
using System.Linq;
using Xunit;

// Logger2 and the registry key are global to the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    internal static class LogFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>All the text of the rolling log files in a folder; the logger may still hold them open.</summary>
        public static string ReadAll(string folder)
        {
            return string.Concat(Directory.GetFiles(folder).OrderBy(f => f).Select(f =>
            {
                using (var stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }));
        }
    }
}
