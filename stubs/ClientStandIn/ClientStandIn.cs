// Stand-in for the client application that is installed beside the launcher (a host program these
// machines lack). It writes the launcher's settings as the client's installer would, then serves
// the command pipe in the launcher's framing and JSON, and for each launch an event pipe. Its
// licence answer always refuses (a status below 3): nothing may change that.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using App.Strings;
using deeplink_launcher.crypto;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace ClientStandIn
{
    internal sealed class ClientStandIn
    {
        /// <summary>The only licence status this stand-in answers; below 3, so the launch is refused.</summary>
        public const int LicenseStatus = 1;

        private const int ProgressCode = 1;
        private const int DoneCode = 3;
        private const int FailedCode = 0;

        private readonly string pipeName;
        private readonly string middlewarePath;
        private readonly string middlewarePort;
        private readonly Dictionary<string, string> devices;

        public ClientStandIn(string pipeName, string middlewarePath, string middlewarePort, IEnumerable<string> devicePasswords)
        {
            this.pipeName = pipeName;
            this.middlewarePath = middlewarePath;
            this.middlewarePort = middlewarePort;
            this.devices = devicePasswords.Select(d => d.Split(new[] { '=' }, 2)).ToDictionary(d => d[0], d => d.Length > 1 ? d[1] : string.Empty);
        }

        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono ClientStandIn.exe PIPE_NAME MIDDLEWARE_PATH MIDDLEWARE_PORT [DEVICE_ID=PASSWORD ...]");
                return 2;
            }

            var standIn = new ClientStandIn(args[0], args[1], args[2], args.Skip(3));
            standIn.WriteLauncherSettings();
            Console.WriteLine("settings written; serving pipe " + args[0]);
            standIn.Serve();
            return 0;
        }

        /// <summary>
        /// The three encrypted values that Launcher.Initialize reads, under the launcher's key. The key
        /// is closed so that the values reach the disk for other processes.
        /// </summary>
        public void WriteLauncherSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(string.Format(StringPool.Text40(), StringPool.Text39())))
            {
                key.SetValue(StringPool.Text07(), Crypto.AESEncrypt256(this.pipeName));
                key.SetValue(StringPool.Text08(), Crypto.AESEncrypt256(this.middlewarePath));
                key.SetValue(StringPool.Text09(), Crypto.AESEncrypt256(this.middlewarePort));
            }
        }

        /// <summary>
        /// Serves the command pipe for ever, each client on its own thread. The next instance waits
        /// as soon as one is taken, so the pipe never goes away between one client and the next.
        /// </summary>
        public void Serve()
        {
            while (true)
            {
                var pipe = new NamedPipeServerStream(this.pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                new Thread(() => this.ServeClient(pipe)) { IsBackground = true }.Start();
            }
        }

        private void ServeClient(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                bool loggedIn = false;
                string request;

                while ((request = Receive(pipe)) != null)
                {
                    Send(pipe, this.Answer(request, ref loggedIn));
                }
            }
        }

        private string Answer(string request, ref bool loggedIn)
        {
            JObject jRequest = JObject.Parse(request);
            string method = (string)jRequest[StringPool.Text25()];
            JObject jParams = jRequest[StringPool.Text28()] as JObject ?? new JObject();
            var response = new JObject { { StringPool.Text25(), method } };

            if (method == StringPool.Text54())
            {
                loggedIn = (string)jParams[StringPool.Text52()] == this.middlewarePath && (string)jParams[StringPool.Text53()] == this.middlewarePort;
                return Result(response, loggedIn ? 0 : 1, loggedIn ? null : "wrong middleware path or port");
            }

            if (!loggedIn)
            {
                return Result(response, 2, "not logged in");
            }

            if (method == StringPool.Text62())
            {
                response.Add(StringPool.Text28(), new JObject { { StringPool.Text68(), LicenseStatus } });
                return Result(response, 0, null);
            }

            if (method == StringPool.Text73())
            {
                string deviceId = (string)jParams[StringPool.Text72()] ?? string.Empty;
                bool known = this.devices.TryGetValue(deviceId, out string password) && password == (string)jParams[StringPool.Text44()];
                string eventPipeName = this.pipeName + "." + Guid.NewGuid().ToString("N");

                StartEvents(eventPipeName, deviceId, known);
                response.Add(StringPool.Text28(), new JObject { { StringPool.Text78(), eventPipeName } });
                return Result(response, 0, null);
            }

            return Result(response, 3, "unknown method " + method);
        }

        private static string Result(JObject response, int result, string error)
        {
            response.Add(StringPool.Text58(), result);
            if (error != null)
            {
                response.Add(StringPool.Text66(), error);
            }

            return response.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Opens the event pipe before the launch answer is sent, then, once the launcher connects,
        /// sends one progress event and the outcome: code 3, or code 0 with the failure marker.
        /// </summary>
        private static void StartEvents(string eventPipeName, string deviceId, bool known)
        {
            var pipe = new NamedPipeServerStream(eventPipeName, PipeDirection.InOut, 1);

            new Thread(() =>
            {
                using (pipe)
                {
                    pipe.WaitForConnection();
                    Send(pipe, Event(ProgressCode, "opening a session to " + deviceId));
                    Send(pipe, known ? Event(DoneCode, "session to " + deviceId + " open") : Event(FailedCode, StringPool.Text31() + ": unknown device or wrong password: " + deviceId));
                }
            }) { IsBackground = true }.Start();
        }

        private static string Event(int code, string message)
        {
            var jParams = new JObject { { StringPool.Text29(), code }, { StringPool.Text30(), message } };
            return new JObject { { StringPool.Text25(), StringPool.Text27() }, { StringPool.Text28(), jParams } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>One frame as PipeClient.Send writes it: UTF-16 unit count, byte count, UTF-16LE.</summary>
        private static void Send(Stream pipe, string message)
        {
            byte[] payload = Encoding.Unicode.GetBytes(message);
            var writer = new BinaryWriter(pipe);
            writer.Write(message.Length);
            writer.Write(payload.Length);
            writer.Write(payload);
            writer.Flush();
        }

        /// <summary>One frame as PipeClient.Receive reads it; null when the client has gone.</summary>
        private static string Receive(Stream pipe)
        {
            try
            {
                var reader = new BinaryReader(pipe);
                reader.ReadInt32();
                int count = reader.ReadInt32();
                byte[] payload = reader.ReadBytes(count);
                return payload.Length == count ? Encoding.Unicode.GetString(payload) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
