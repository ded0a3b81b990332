/*
 * Sets up the process-wide Serilog logger from a numeric level and an optional file path, and
 * gives static one-line wrappers per level. Configure must run first for anything to reach a file:
 * the wrappers write through Log.Logger, which Configure replaces and whose old instance it
 * disposes.
 */
using System.IO;
using Serilog;
using App.Strings;

#pragma warning disable CA1031, CA1303
namespace RegistryStorage
{
    internal sealed class Logger2
    {
        /// <summary>
        /// The numbers match Serilog's level order, because callers cast a stored integer straight
        /// to this enum.
        /// </summary>
        public enum LogLevel
        {
            Verbose = 0,
            Debug = 1,
            Information = 2,
            Warning = 3,
            Error = 4,
            Fatal = 5
        }

        public static bool Configure(LogLevel level = LogLevel.Information, string logFile = null)
        {
            if (!string.IsNullOrEmpty(logFile))
            {
                string directoryname = Path.GetDirectoryName(logFile);

                // A plain file name has no directory part: it is written in the current folder.
                if (!string.IsNullOrEmpty(directoryname) && !Directory.Exists(directoryname))
                {
                    Directory.CreateDirectory(directoryname);
                }
            }

            LoggerConfiguration logconfig = new LoggerConfiguration();

            switch (level)
            {
                case LogLevel.Verbose:
                    logconfig.MinimumLevel.Verbose();
                    break;
                case LogLevel.Debug:
                    logconfig.MinimumLevel.Debug();
                    break;
                case LogLevel.Information:
                    logconfig.MinimumLevel.Information();
                    break;
                case LogLevel.Warning:
                    logconfig.MinimumLevel.Warning();
                    break;
                case LogLevel.Error:
                    logconfig.MinimumLevel.Error();
                    break;
                case LogLevel.Fatal:
                    logconfig.MinimumLevel.Fatal();
                    break;
                // An integer outside 0–5, for example 9 cast from the registry, ends up here and
                // logs at Debug.
                default:
                    logconfig.MinimumLevel.Debug();
                    break;
            }
                       
            // With no file name, no sink is added, so the new logger drops every event.
            if (!string.IsNullOrEmpty(logFile))
            {
                // The file rolls daily, each file is capped at 1073741824 bytes (2^30, one GiB),
                // and at most 31 files are retained.
                logconfig.WriteTo.File(logFile, outputTemplate: StringPool.Text47(), fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, rollingInterval: RollingInterval.Day);
            }
        
            ILogger previous = Log.Logger;
            Log.Logger = logconfig.CreateLogger();
            // The replaced logger is disposed, which flushes and closes its file.
            (previous as System.IDisposable)?.Dispose();

            // Every path that returns reaches this line, so a failure such as CreateDirectory
            // throwing leaves through an exception rather than a false result.
            return true;
        }

        /// <summary>
        /// Serilog's Log.Logger starts as a silent logger, so messages sent before Configure are
        /// dropped rather than failing.
        /// </summary>
        public static void LogVerbose(string message)
        {
            if(Log.Logger != null)
            {
                Log.Logger.Verbose(message);
            }
        }

        public static void LogDebug(string message)
        {
            if (Log.Logger != null)
            {
                Log.Logger.Debug(message);
            }
        }

        public static void LogInformation(string message)
        {
            if (Log.Logger != null)
            {
                Log.Logger.Information(message);
            }
        }

        public static void LogWarning(string message)
        {
            if (Log.Logger != null)
            {
                Log.Logger.Warning(message);
            }
        }

        public static void LogError(string message)
        {
            if (Log.Logger != null)
            {
                Log.Logger.Error(message);
            }
        }

        public static void LogFatal(string message)
        {
            if (Log.Logger != null)
            {
                Log.Logger.Fatal(message);
            }
        }
    }
}
