// The program hides its own strings behind these methods. Each returns a placeholder, never the
// hidden text: its own name, plus only what its call site's form needs (format items, the lower-case
// URI scheme, "." for the local pipe server, the AES key and IV lengths, Serilog's template tokens).
namespace App.Strings
{
    /// <summary>
    /// Every method takes no arguments and returns the same text on each call, so a writer and a
    /// reader of a registry value, a JSON field or a log line stay in step only by calling the same
    /// method. The tests, for example, look for log lines by calling these methods rather than by
    /// keeping their own copies of the text.
    /// </summary>
    internal static class StringPool
    {
        public static string Text00() => "Text00";

        public static string Text01() => "Text01";

        /// <summary>
        /// Holds one format item. LaunchTests formats it with Text39() to name the log folder under
        /// HOME's .config folder.
        /// </summary>
        public static string Text02() => "Text02{0}";

        public static string Text03() => "Text03";

        public static string Text04() => "Text04";

        public static string Text05() => "Text05";

        public static string Text06() => "Text06";

        public static string Text07() => "Text07";

        public static string Text08() => "Text08";

        public static string Text09() => "Text09";

        public static string Text10() => "Text10";

        public static string Text11() => "Text11";

        public static string Text12() => "Text12";

        public static string Text13() => "Text13";

        public static string Text14() => "Text14";

        public static string Text15() => "Text15";

        public static string Text16() => "Text16";

        public static string Text17() => "Text17";

        public static string Text18() => "Text18";

        public static string Text19() => "Text19";

        public static string Text20() => "Text20 {0}";

        public static string Text21() => "Text21";

        public static string Text22() => "Text22";

        public static string Text23() => "Text23 {0}";

        public static string Text24() => "Text24";

        public static string Text25() => "Text25";

        public static string Text26() => "Text26";

        public static string Text27() => "Text27";

        public static string Text28() => "Text28";

        public static string Text29() => "Text29";

        public static string Text30() => "Text30";

        public static string Text31() => "Text31";

        public static string Text32() => "Text32 {0}";

        /// <summary>
        /// Needs two arguments, and Text38 needs three; string.Format with fewer arguments than the
        /// highest index plus one throws FormatException.
        /// </summary>
        public static string Text33() => "Text33 {0} {1}";

        public static string Text34() => "Text34 {0}";

        public static string Text35() => "Text35";

        public static string Text36() => "Text36";

        /// <summary>
        /// Holds only a format item, so string.Format(Text37(), x) gives x's text alone.
        /// </summary>
        public static string Text37() => "{0}";

        public static string Text38() => "Text38 {0} {1} {2}";

        public static string Text39() => "Text39";

        /// <summary>
        /// Formatted with Text39() into the name of the HKEY_CURRENT_USER key that holds the
        /// launcher's settings; ClientStandIn and LauncherTests both build the key name this way.
        /// </summary>
        public static string Text40() => "Text40{0}";

        public static string Text41() => "Text41";

        public static string Text42() => "text42";

        public static string Text43() => "Text43";

        public static string Text44() => "Text44";

        public static string Text45() => "Text45";

        public static string Text46() => "Text46";

        /// <summary>
        /// After the name come message-template tokens: the timestamp down to milliseconds, the
        /// level as three upper-case letters, the message with strings unquoted, a line break, and
        /// then any exception text.
        /// </summary>
        public static string Text47() => "Text47 {Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

        public static string Text48() => "Text48";

        public static string Text49() => "Text49";

        public static string Text50() => "Text50";

        public static string Text51() => "Text51";

        public static string Text52() => "Text52";

        public static string Text53() => "Text53";

        public static string Text54() => "Text54";

        public static string Text55() => "Text55";

        public static string Text56() => "Text56";

        public static string Text57() => "Text57";

        public static string Text58() => "Text58";

        public static string Text59() => "Text59 {0}";

        public static string Text60() => "Text60";

        public static string Text61() => "Text61";

        public static string Text62() => "Text62";

        public static string Text63() => "Text63";

        public static string Text64() => "Text64";

        public static string Text65() => "Text65";

        public static string Text66() => "Text66";

        public static string Text67() => "Text67 {0} {1}";

        public static string Text68() => "Text68";

        public static string Text69() => "Text69";

        public static string Text70() => "Text70";

        public static string Text71() => "Text71";

        public static string Text72() => "Text72";

        public static string Text73() => "Text73";

        public static string Text74() => "Text74";

        public static string Text75() => "Text75";

        public static string Text76() => "Text76";

        public static string Text77() => "Text77 {0}";

        public static string Text78() => "Text78";

        public static string Text79() => "Text79";

        public static string Text80() => "Text80";

        public static string Text81() => "Text81";

        public static string Text82() => "Text82";

        public static string Text83() => "Text83";

        public static string Text84() => ".";

        public static string Text85() => "Text85";

        public static string Text86() => "Text86";

        public static string Text87() => "Text87";

        public static string Text88() => "Text88";

        public static string Text89() => "Text89";

        /// <summary>
        /// One format item takes a device id. WindowTests writes this text, formatted with "D1", as
        /// an ini key under section Text89 and expects ConfigReader to find it.
        /// </summary>
        public static string Text90() => "Text90{0}";

        public static string Text91() => "Text91";

        public static string Text92() => "Text92";

        public static string Text93() => "Text93";

        public static string Text94() => "Text94";

        public static string Text95() => "Text95";

        /// <summary>
        /// PadRight fills with '0' up to 32 characters and leaves longer text unchanged; "Text96"
        /// has 6 characters, so 26 zeros follow.
        /// </summary>
        public static string Text96() => "Text96".PadRight(32, '0');

        /// <summary>
        /// Uses the same padding, to 16 characters: the 6 characters of "Text97" get 10 zeros.
        /// </summary>
        public static string Text97() => "Text97".PadRight(16, '0');
    }
}
