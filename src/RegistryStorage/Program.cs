/*
 * Takes a device id and password from a custom-scheme URI or from command-line switches, then
 * launches and surfaces a remote session window. Launcher.Initialize reads logging and connection
 * settings from the registry and must run before AuthenticateAndLaunch. That method drives a
 * ServerSession over a local command pipe through login, a license check and a launch-token
 * request, then uses the token as the name of an event pipe. It waits there for a completion
 * event, then maximizes and brings forward the top-level windows whose titles match a title stored
 * per device. ServerSession builds JSON requests, and PipeClient frames each one with two 32-bit
 * lengths before the UTF-16 text.
 */
using System;
using System.Windows.Forms;
using System.Web;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;
using CommandLine;
using Newtonsoft.Json.Linq;
using App.Strings;
using deeplink_launcher.crypto;

#pragma warning disable CA1031, CA1303

namespace RegistryStorage
{
    /// <summary>
    /// Holds the session and the three encrypted connection settings. Initialize fills both;
    /// AuthenticateAndLaunch without it hits a null session, which its catch turns into false.
    /// </summary>
    internal class Launcher
    {
        static string StrDeeplinkInformationFolder = StringPool.Text39();
        /// <summary>
        /// Every registry read below uses this one key path, built from the folder name.
        /// </summary>
        static string StrConnectionInformationFile = string.Format(StringPool.Text40(), StrDeeplinkInformationFolder);

        private ServerSession session;

        /// <summary>
        /// Disconnect closes only the command pipe; the event pipe is left to ServerSession's own
        /// finalizer.
        /// </summary>
        ~Launcher()
        {
            if (this.session != null)
            {
                this.session.Disconnect();
            }
            this.session = null;
        }

        public bool Initialize()
        {
            try
            {
                // Debug (1) is the default when the value is absent; the stored integer is cast to
                // LogLevel without a range check.
                int logLevel = RegistryValueStore.GetRegistryValue<int>(StrConnectionInformationFile, StringPool.Text00(), (int)Logger2.LogLevel.Debug);
                string logDatPath = RegistryValueStore.GetRegistryValue<string>(StrConnectionInformationFile, StringPool.Text01(), string.Empty);

                if (string.IsNullOrEmpty(logDatPath))
                {
                    // An empty or missing registry path falls back to a folder under roaming
                    // application data.
                    logDatPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(StringPool.Text02(), StrDeeplinkInformationFolder));
                }

                // Runs on both the registry value and the fallback, so a stored path may use
                // %NAME% variables.
                logDatPath = Environment.ExpandEnvironmentVariables(logDatPath);

                // Configure returns true or throws, so a failure while setting up logging reaches
                // the catch below.
                if (!Logger2.Configure((Logger2.LogLevel)logLevel, System.IO.Path.Combine(logDatPath, StringPool.Text03())))
                {
                    return false;
                }

                Logger2.LogInformation(StringPool.Text04());
                Logger2.LogInformation(StringPool.Text05());
                Logger2.LogInformation(StringPool.Text06() + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                Logger2.LogInformation(StringPool.Text04());

                // The session exists from here on even if the settings check below fails, but no
                // pipe is opened yet.
                this.session = new ServerSession();

                // These three values are stored encrypted and are decrypted only when
                // AuthenticateAndLaunch uses them.
                this.SharedStrAppName = RegistryValueStore.GetRegistryValue<string>(StrConnectionInformationFile, StringPool.Text07(), string.Empty);
                this.SharedStrMiddlewarePath = RegistryValueStore.GetRegistryValue<string>(StrConnectionInformationFile, StringPool.Text08(), string.Empty);
                this.SharedStrMiddlewarePort = RegistryValueStore.GetRegistryValue<string>(StrConnectionInformationFile, StringPool.Text09(), string.Empty);

                // All three must be non-empty. A value that later fails to decrypt becomes an
                // empty string, which ConnectPipe or Login then reject.
                if (string.IsNullOrEmpty(this.SharedStrAppName) || string.IsNullOrEmpty(this.SharedStrMiddlewarePath) || string.IsNullOrEmpty(this.SharedStrMiddlewarePort))
                {
                    Logger2.LogError(StringPool.Text10());

                    return false;
                }

                Logger2.LogDebug(StringPool.Text11());
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text12() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the launch sequence in order: command pipe, login, license status, launch token,
        /// event pipe, event wait, window search. Each step's failure returns false, and most of
        /// them also show a message box. The login and token failures and any exception disconnect
        /// the command pipe first. It returns true once a completion event arrives, whether or not
        /// any window is found.
        /// </summary>
        public bool AuthenticateAndLaunch(string deviceId, string password, bool fullScreen = false)
        {
            try
            {
                string strMessage = string.Empty;

                // The decrypted application name is the command pipe name.
                if (this.session.ConnectPipe(Crypto.AESDecrypt256(this.SharedStrAppName)) == false)
                {
                    strMessage = StringPool.Text13();
                    Logger2.LogWarning(StringPool.Text14() + strMessage);
                    ShowErrorMessage(strMessage);

                    return false;
                }

                Logger2.LogDebug(StringPool.Text15());

                if (this.session.Login(Crypto.AESDecrypt256(this.SharedStrMiddlewarePath), Crypto.AESDecrypt256(this.SharedStrMiddlewarePort)) == false)
                {
                    this.session.Disconnect();
                    strMessage = StringPool.Text16();
                    Logger2.LogWarning(StringPool.Text17());
                    ShowErrorMessage(strMessage);

                    return false;
                }

                Logger2.LogDebug(StringPool.Text18());

                int nStatus = 0;

                // A failure here only logs; the user sees no message and the command pipe stays
                // open.
                if (this.session.GetLicenseStatus(ref nStatus) == false)
                {
                    Logger2.LogWarning(StringPool.Text19());

                    return false;
                }

                // Any status below 3 is refused: a status of 2 puts 2 into the Text20 message and
                // returns false, and 3 or more continues.
                if (nStatus < 3)
                {
                    strMessage = string.Format(StringPool.Text20(), nStatus);
                    Logger2.LogWarning(StringPool.Text14() + strMessage);
                    ShowErrorMessage(strMessage);

                    return false;
                }

                Logger2.LogDebug(StringPool.Text21() + nStatus.ToString());

                string strToken = string.Empty;

                // On success strToken holds the name of the event pipe opened next.
                if (this.session.RequestLaunchToken(deviceId, password, fullScreen, out strToken) == false)
                {
                    this.session.Disconnect();
                    strMessage = string.Format(StringPool.Text22());
                    Logger2.LogWarning(StringPool.Text14() + strMessage);
                    ShowErrorMessage(strMessage);

                    return false;
                }

                Logger2.LogInformation(string.Format(StringPool.Text23(), deviceId));

                if (this.session.ConnectEventPipe(strToken) == false)
                {
                    ShowErrorMessage(StringPool.Text24());

                    return false;
                }

                // Receive leaves its buffer unchanged when the size prefix is zero or less, so
                // whatever is left in strEvent is what gets parsed next in that case.
                string strEvent = string.Empty;

                // The loop has no time limit of its own. It ends only on an event with code 3, an
                // error event, a dropped event pipe, or an exception from parsing.
                while (true)
                {
                    // A failed receive on a pipe that is still connected is retried; only a
                    // disconnected event pipe ends the wait with an error.
                    if (this.session.ReceiveEvent(ref strEvent) == false)
                    {
                        if (this.session.IsEventPipeConnected() == false)
                        {
                            ShowErrorMessage(StringPool.Text24());

                            return false;
                        }

                        strEvent = string.Empty;
                        continue;
                    }

                    // Text that is not a JSON object throws here and leaves through the catch,
                    // which disconnects the command pipe.
                    JObject jEvent = JObject.Parse(strEvent);

                    // Events without the Text25 key are skipped; the others are logged before
                    // their type is checked.
                    if (jEvent.ContainsKey(StringPool.Text25()) == false)
                    {
                        strEvent = string.Empty;
                        continue;
                    }

                    Logger2.LogDebug(StringPool.Text26() + strEvent);

                    if (jEvent[StringPool.Text25()].ToString() != StringPool.Text27())
                    {
                        continue;
                    }

                    // A matching event must carry a Text28 object with Text29 and Text30 entries;
                    // a missing one throws and ends the method through the catch.
                    JObject jParam = jEvent[StringPool.Text28()].ToObject<JObject>();
                    int nEventCode = jParam[StringPool.Text29()].ToObject<int>();
                    string strEventMessage = jParam[StringPool.Text30()].ToString();

                    // Code 0 is fatal only when its message contains Text31. Code 3 finishes the
                    // wait, and every other code is ignored.
                    if (nEventCode == 0)
                    {
                        if (strEventMessage.IndexOf(StringPool.Text31()) == -1)
                        {
                            continue;
                        }

                        string strError = string.Format(StringPool.Text32(), strEventMessage);
                        Logger2.LogWarning(string.Format(StringPool.Text33(), strEventMessage, nEventCode));
                        ShowErrorMessage(strError);

                        return false;
                    }

                    if (nEventCode == 3)
                    {
                        break;
                    }
                }

                // If the profile has no entry for this device, the title is ConfigReader's default
                // text rather than an empty string.
                string strWindowTitle = ConfigReader.ReadConfigValue(deviceId);

                this.SearchWindowsByTitle(strWindowTitle);

                Logger2.LogDebug(string.Format(StringPool.Text34(), strWindowTitle));
            }
            catch (Exception e)
            {
                if (this.session != null && this.session.IsPipeConnected())
                {
                    this.session.Disconnect();
                }

                Logger2.LogError(StringPool.Text35() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// The title is wrapped in a GCHandle so the native callback can recover it from the lParam
        /// pointer. EnumWindows runs every callback before it returns, so freeing the handle in
        /// finally is only done after the last use.
        /// </summary>
        public void SearchWindowsByTitle(string title)
        {
            GCHandle handle = GCHandle.Alloc(title);

            try
            {
                NativeMethods.EnumWindows(new NativeMethods.EnumWindowsCallback(this.MatchWindow), GCHandle.ToIntPtr(handle));
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text36() + e.ToString());
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Called once per top-level window by EnumWindows. Returning true on every path keeps the
        /// enumeration going, so every matching window is maximized, not just the first. Windows
        /// with a nonzero GetParent result are skipped.
        /// </summary>
        public bool MatchWindow(nint hwnd, nint lParam)
        {
            GCHandle handle = GCHandle.FromIntPtr(lParam);
            string strTitle = handle.Target as string;

            if (NativeMethods.GetParent(hwnd) != 0)
            {
                return true;
            }

            // Titles longer than 255 characters are cut short before matching.
            StringBuilder sbWindowText = new StringBuilder(256);

            // Windows with empty titles are skipped. The title is placed into the Text37 pattern
            // without escaping, so regex characters in it act as pattern syntax: a title of "a.b"
            // also matches "axb".
            if (NativeMethods.GetWindowText(hwnd, sbWindowText, sbWindowText.Capacity) > 0 && new Regex(string.Format(StringPool.Text37(), strTitle)).IsMatch(sbWindowText.ToString()))
            {
                // 3 is the Win32 show command that shows the window maximized.
                NativeMethods.ShowWindow(hwnd, 3);

                // The system may refuse the foreground change; the result is only logged.
                bool bForeground = NativeMethods.SetForegroundWindow(hwnd);

                Logger2.LogInformation(string.Format(StringPool.Text38(), sbWindowText.ToString(), hwnd, bForeground.ToString()));

                return true;
            }

            return true;
        }

        /// <summary>
        /// Modal box titled with the assembly name; the caller waits until it is dismissed.
        /// </summary>
        private static void ShowErrorMessage(string strMessage)
        {
            MessageBox.Show(strMessage, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Encrypted values from the registry, filled by Initialize.
        /// </summary>
        private string SharedStrAppName = string.Empty;
        private string SharedStrMiddlewarePath = string.Empty;
        private string SharedStrMiddlewarePort = string.Empty;
    }

    /// <summary>
    /// Request/response client over two pipes: a command pipe for JSON requests that each expect
    /// one reply, and an event pipe that streams events. Login is the only place that sets the
    /// authenticated flag, and nothing here clears it. GetLicenseStatus and RequestLaunchToken
    /// refuse to run without it.
    /// </summary>
    internal sealed class ServerSession
    {
        private PipeClient commandPipe;
        private PipeClient eventPipe;
        private bool authenticated;

        public bool IsAuthenticated()
        {
            return this.authenticated;
        }

        public bool IsPipeConnected()
        {
            if (this.commandPipe == null)
            {
                return false;
            }

            return this.commandPipe.IsConnected();
        }

        public bool IsEventPipeConnected()
        {
            if (this.eventPipe == null)
            {
                return false;
            }

            return this.eventPipe.IsConnected();
        }

        public ServerSession()
        {
            this.commandPipe = null;
            this.eventPipe = null;
            this.authenticated = false;
        }

        /// <summary>
        /// Closes whichever pipes are still connected when the session is collected.
        /// </summary>
        ~ServerSession()
        {
            if (this.commandPipe != null && this.commandPipe.IsConnected())
            {
                this.commandPipe.Close();
            }

            if (this.eventPipe != null && this.eventPipe.IsConnected())
            {
                this.eventPipe.Close();
            }
        }

        /// <summary>
        /// Reuses the existing PipeClient, whose Connect closes any earlier stream, and waits up to
        /// 3000 ms for the server.
        /// </summary>
        public bool ConnectPipe(string pipeName)
        {
            try
            {
                if (this.commandPipe == null)
                {
                    this.commandPipe = new PipeClient();
                }

                if (this.commandPipe.Connect(pipeName, 3000) == false)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text48() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the command pipe is closed. Clearing the reference makes the next ConnectPipe build
        /// a fresh PipeClient, and the event pipe is untouched.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.commandPipe != null)
                {
                    if (this.commandPipe.IsConnected())
                    {
                        this.commandPipe.Close();
                    }
                    this.commandPipe = null;
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text49() + e.ToString());
            }
        }

        /// <summary>
        /// Sends one login request: Text25 set to Text54, and a Text28 object holding the path
        /// under Text52 and the port under Text53. The reply must echo Text54 under Text25 and
        /// carry 0 under Text58. A reply of 5 logs 5 and returns false, and a missing Text58 throws
        /// and is caught as false.
        /// </summary>
        public bool Login(string middlewarePath, string middlewarePort)
        {
            try
            {
                if (this.commandPipe == null || this.commandPipe.IsConnected() == false)
                {
                    Logger2.LogWarning(StringPool.Text50());

                    return false;
                }

                if (string.IsNullOrEmpty(middlewarePath) || string.IsNullOrEmpty(middlewarePort))
                {
                    Logger2.LogWarning(StringPool.Text51());

                    return false;
                }

                JObject jParams = new JObject();
                jParams.Add(StringPool.Text52(), middlewarePath);
                jParams.Add(StringPool.Text53(), middlewarePort);

                JObject jObject = new JObject();
                jObject.Add(StringPool.Text25(), StringPool.Text54());
                jObject.Add(StringPool.Text28(), jParams);

                // Formatting.None writes the request as one line with no whitespace.
                string strBuffer = jObject.ToString(Newtonsoft.Json.Formatting.None);

                if (this.commandPipe.Send(strBuffer) == false)
                {
                    Logger2.LogWarning(StringPool.Text55());

                    return false;
                }

                string strResponse = string.Empty;

                if (this.commandPipe.Receive(ref strResponse) == false)
                {
                    Logger2.LogWarning(StringPool.Text56());

                    return false;
                }

                JObject jResponse = JObject.Parse(strResponse);

                if (jResponse.ContainsKey(StringPool.Text25()) == false)
                {
                    Logger2.LogWarning(StringPool.Text57());

                    return false;
                }

                if (jResponse[StringPool.Text25()].ToString() != StringPool.Text54())
                {
                    Logger2.LogWarning(StringPool.Text57());

                    return false;
                }

                int nResponse = jResponse[StringPool.Text58()].ToObject<int>();

                if (nResponse != 0)
                {
                    Logger2.LogWarning(String.Format(StringPool.Text59(), nResponse));

                    return false;
                }

                // Reached only after a zero result code.
                this.authenticated = true;
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text60() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends Text62 with an empty Text28 object and reads the status from Text68 inside the
        /// reply's Text28 object. status is written only on success, so on false the caller's value
        /// is unchanged. A nonzero result code also reads the Text66 error text for the log.
        /// </summary>
        public bool GetLicenseStatus(ref int status)
        {
            try
            {
                if (this.commandPipe == null || this.commandPipe.IsConnected() == false || this.IsAuthenticated() == false)
                {
                    Logger2.LogWarning(StringPool.Text61());

                    return false;
                }

                JObject jResult = new JObject();
                JObject jRequest = new JObject();
                jRequest.Add(StringPool.Text25(), StringPool.Text62());
                jRequest.Add(StringPool.Text28(), jResult);

                string strRequest = jRequest.ToString(Newtonsoft.Json.Formatting.None);

                if (this.commandPipe.Send(strRequest) == false)
                {
                    Logger2.LogWarning(StringPool.Text63());

                    return false;
                }

                string strResponse = string.Empty;

                if (this.commandPipe.Receive(ref strResponse) == false)
                {
                    Logger2.LogWarning(StringPool.Text64());

                    return false;
                }

                JObject jResponse = JObject.Parse(strResponse);

                if (jResponse.ContainsKey(StringPool.Text25()) == false)
                {
                    Logger2.LogWarning(StringPool.Text65());

                    return false;
                }

                if (jResponse[StringPool.Text25()].ToString() != StringPool.Text62())
                {
                    Logger2.LogWarning(StringPool.Text65());

                    return false;
                }

                int nResponse = jResponse[StringPool.Text58()].ToObject<int>();

                if (nResponse != 0)
                {
                    string strErrorString = jResponse[StringPool.Text66()].ToString();

                    Logger2.LogWarning(String.Format(StringPool.Text67(), nResponse, strErrorString));

                    return false;
                }

                JObject jParam = jResponse[StringPool.Text28()].ToObject<JObject>();

                status = jParam[StringPool.Text68()].ToObject<int>();
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text69() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the device id, password and the fullScreen flag as a JSON boolean under Text73,
        /// and returns the reply's Text78 entry as the token. info is set to empty first, so it is
        /// assigned on every path, including failures.
        /// </summary>
        public bool RequestLaunchToken(string deeplinkid, string password, bool fullScreen, out string info)
        {
            info = string.Empty;

            try
            {
                if (this.commandPipe == null || this.commandPipe.IsConnected() == false || this.IsAuthenticated() == false)
                {
                    Logger2.LogWarning(StringPool.Text70());

                    return false;
                }

                if (string.IsNullOrEmpty(deeplinkid) || string.IsNullOrEmpty(password))
                {
                    Logger2.LogWarning(StringPool.Text71());

                    return false;
                }

                JObject jParam = new JObject();
                jParam.Add(StringPool.Text72(), deeplinkid);
                jParam.Add(StringPool.Text44(), password);
                jParam.Add(StringPool.Text45(), fullScreen);

                JObject jRequest = new JObject();
                jRequest.Add(StringPool.Text25(), StringPool.Text73());
                jRequest.Add(StringPool.Text28(), jParam);

                string strRequest = jRequest.ToString(Newtonsoft.Json.Formatting.None);

                if (this.commandPipe.Send(strRequest) == false)
                {
                    Logger2.LogWarning(StringPool.Text74());

                    return false;
                }

                string strResponse = string.Empty;

                if (this.commandPipe.Receive(ref strResponse) == false)
                {
                    Logger2.LogWarning(StringPool.Text75());

                    return false;
                }

                JObject jResponse = JObject.Parse(strResponse);

                if (jResponse.ContainsKey(StringPool.Text25()) == false)
                {
                    Logger2.LogWarning(StringPool.Text76());

                    return false;
                }

                if (jResponse[StringPool.Text25()].ToString() != StringPool.Text73())
                {
                    Logger2.LogWarning(StringPool.Text76());

                    return false;
                }

                int nResponse = jResponse[StringPool.Text58()].ToObject<int>();

                if (nResponse != 0)
                {
                    Logger2.LogWarning(String.Format(StringPool.Text77(), nResponse));

                    return false;
                }

                JObject jReceived = jResponse[StringPool.Text28()].ToObject<JObject>();

                info = jReceived[StringPool.Text78()].ToString();
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text79() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Any previous event pipe is dropped first, and a new PipeClient is built every time.
        /// </summary>
        public bool ConnectEventPipe(string strPipeName)
        {
            try
            {
                if (string.IsNullOrEmpty(strPipeName))
                {
                    Logger2.LogWarning(StringPool.Text80());

                    return false;
                }

                this.DisconnectEventPipe();

                this.eventPipe = new PipeClient();

                if (this.eventPipe.Connect(strPipeName, 3000) == false)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text81() + e.ToString());
            }

            return true;
        }

        /// <summary>
        /// The reference is cleared even when the pipe was already disconnected, so a later
        /// ConnectEventPipe always starts fresh.
        /// </summary>
        public void DisconnectEventPipe()
        {
            try
            {
                if (this.eventPipe != null && this.eventPipe.IsConnected())
                {
                    this.eventPipe.Close();
                }
                this.eventPipe = null;
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text82() + e.ToString());
            }
        }

        /// <summary>
        /// An absent or disconnected pipe returns false without logging. AuthenticateAndLaunch
        /// tells this case apart from a failed read by asking IsEventPipeConnected.
        /// </summary>
        public bool ReceiveEvent(ref string strBuffer)
        {
            try
            {
                if (this.eventPipe == null || this.eventPipe.IsConnected() == false)
                {
                    return false;
                }

                if (this.eventPipe.Receive(ref strBuffer) == false)
                {
                    Logger2.LogWarning(StringPool.Text75());

                    return false;
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text83() + e.ToString());

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Wraps a NamedPipeClientStream to server Text84. The reader and writer exist only after a
    /// successful Connect; Send or Receive before that throws inside their try and returns false.
    /// </summary>
    internal class PipeClient
    {
        private System.IO.Pipes.NamedPipeClientStream pipe;
        private System.IO.BinaryReader sr;
        private System.IO.BinaryWriter sw;

        public bool IsConnected()
        {
            return this.pipe != null && this.pipe.IsConnected;
        }

        /// <summary>
        /// A timeout or other failure leaves an unconnected stream in pipe, so IsConnected stays
        /// false.
        /// </summary>
        public bool Connect(string pipeName, int nTimeout = 3000)
        {
            try
            {
                if (this.pipe != null)
                {
                    this.Close();
                }

                this.pipe = new System.IO.Pipes.NamedPipeClientStream(
                            StringPool.Text84(),
                            pipeName,
                            System.IO.Pipes.PipeDirection.InOut);

                this.pipe.Connect(nTimeout);

                this.sr = new System.IO.BinaryReader(this.pipe);
                // The writer's encoding only matters for string writes; Send writes a prepared
                // byte array. The reader reads only integers and raw bytes.
                this.sw = new System.IO.BinaryWriter(this.pipe, new System.Text.UnicodeEncoding(false, false));
            }
            catch (TimeoutException e)
            {
                Logger2.LogError(StringPool.Text85() + e.ToString());

                return false;
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text85() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Acts only while the pipe reports connected; otherwise the fields are left as they are.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (this.pipe != null && this.pipe.IsConnected)
                {
                    this.sr.Close();
                    this.sr.Dispose();
                    this.sr = null;

                    this.sw.Close();
                    this.sw.Dispose();
                    this.sw = null;

                    this.pipe.Close();
                    this.pipe.Dispose();
                    this.pipe = null;
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text85() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Frame layout: a 32-bit UTF-16 code-unit count, a 32-bit byte count (twice that), then
        /// the UTF-16LE bytes. For "{}" that is 2, 4, then 7B 00 7D 00, twelve bytes in all.
        /// BitConverter uses the machine's byte order, which is little-endian on Windows x86 and
        /// x64.
        /// </summary>
        public bool Send(string message)
        {
            try
            {
                int nMessageLength = message.Length;
                byte[] bTotalSize = BitConverter.GetBytes(nMessageLength);
                byte[] bMessageLength = BitConverter.GetBytes(nMessageLength * 2);
                byte[] bMessage = UnicodeEncoding.Unicode.GetBytes(message);
                byte[] bPacket = bTotalSize.Concat(bMessageLength).Concat(bMessage).ToArray();

                this.sw.Write(bPacket);
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text85() + e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads one frame written in Send's layout. The first integer acts only as a nonzero test:
        /// zero or less returns true and leaves message unchanged. The second integer is the byte
        /// count, and a negative one returns false. Fewer than 4 bytes for it throws in
        /// BitConverter and is caught as false.
        /// </summary>
        public bool Receive(ref string message)
        {
            try
            {
                if (this.pipe == null || this.pipe.IsConnected == false)
                {
                    Logger2.LogWarning(StringPool.Text86());

                    return false;
                }

                int nSize = this.sr.ReadInt32();

                if (nSize > 0)
                {
                    int nMessageLength = BitConverter.ToInt32(this.sr.ReadBytes(4), 0);

                    if (nMessageLength < 0)
                    {
                        return false;
                    }

                    using (System.IO.MemoryStream mesg = new System.IO.MemoryStream())
                    {
                        // ReadBytes returns fewer bytes only when the stream ends, so an empty
                        // chunk means the pipe closed mid-message.
                        while (mesg.Length < nMessageLength)
                        {
                            // Each read asks for at most 64 KiB: a 150000-byte body takes reads of
                            // 65536, 65536 and 18928.
                            int nChunk = (int)Math.Min(nMessageLength - mesg.Length, 65536L);
                            byte[] bread = this.sr.ReadBytes(nChunk);

                            if (bread.Length == 0)
                            {
                                return false;
                            }

                            mesg.Write(bread, 0, bread.Length);
                        }

                        // GetBuffer avoids a copy, and the explicit length keeps the stream's
                        // unused capacity out of the text.
                        message = UnicodeEncoding.Unicode.GetString(mesg.GetBuffer(), 0, (int)mesg.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Logger2.LogError(StringPool.Text87() + e.ToString());

                return false;
            }

            return true;
        }
    }
}

namespace RegistryStorage
{
    internal class Program
    {
        /// <summary>
        /// Switch definitions for CommandLineParser, used only when the URI path does not supply
        /// both the device id and the password.
        /// </summary>
        public class CommandLineOptions
        {
            [Option('i', "device_id", Required = true, HelpText = "Deep-Link DeviceID")]
            public string DeviceId { get; set; }

            [Option('p', "password", Required = true, HelpText = "Deep-Link Device Password")]
            public string Password { get; set; }

            [Option('f', "fullscreen", Required = false, HelpText = "Deep-Link Full-Screen")]
            public bool FullScreen { get; set; }
        }

        static void Main(string[] args)
        {
            Program.CommandLineOptions optionArgument = new Program.CommandLineOptions();

            // With no arguments, the program only prints the Text41 text and exits.
            if (args.Length == 0)
            {
                Console.WriteLine(StringPool.Text41());
                return;
            }

            optionArgument.DeviceId = string.Empty;
            optionArgument.Password = string.Empty;
            // Full screen defaults to true for the URI path; the switch path replaces it with the
            // -f value, which is false unless given.
            optionArgument.FullScreen = true;

            try
            {
                // A first argument that is not an absolute URI, such as "-i", throws here and
                // falls through to switch parsing.
                Uri uri = new Uri(args[0]);

                if(uri.Scheme == StringPool.Text42())
                {                
                    // ParseQueryString decodes percent-escapes, and a missing key yields null,
                    // which the emptiness check below treats as absent.
                    optionArgument.DeviceId = HttpUtility.ParseQueryString(uri.Query).Get(StringPool.Text43());
                    optionArgument.Password = HttpUtility.ParseQueryString(uri.Query).Get(StringPool.Text44());
                    // Convert.ToBoolean accepts "true" or "false" in any case and turns null into
                    // false. Other text such as "1" throws after the id and password are already
                    // set, so they are kept and FullScreen stays true.
                    optionArgument.FullScreen = System.Convert.ToBoolean(HttpUtility.ParseQueryString(uri.Query).Get(StringPool.Text45()));
                }
            }
            catch (Exception)
            {
                // string parameter
            }

            if (string.IsNullOrEmpty(optionArgument.DeviceId) || string.IsNullOrEmpty(optionArgument.Password))
            {
                // WithParsed runs only when parsing succeeds. On failure the library prints its
                // help, the values stay empty, and the program still goes on to Initialize, where
                // RequestLaunchToken later rejects the empty id.
                Parser.Default.ParseArguments<CommandLineOptions>(args).WithParsed(options =>
                {
                    optionArgument.DeviceId = options.DeviceId;
                    optionArgument.Password = options.Password;
                    optionArgument.FullScreen = options.FullScreen;
                });
            }

            Launcher lib = new Launcher();

            if(lib.Initialize() == false)
            {
                MessageBox.Show(StringPool.Text46(), Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }                             

            // The result is not used; the process ends when this returns.
            lib.AuthenticateAndLaunch(optionArgument.DeviceId, optionArgument.Password, optionArgument.FullScreen);
        }
    }
}
