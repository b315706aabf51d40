/*
 * Gives each test its own empty temp directory, writes input files into it, runs WptList.dll there
 * through the dotnet host and reads back what it produced. Text inputs are written as UTF-8
 * without a byte order mark, while text outputs are decoded as Windows-1252, so expected strings
 * hold the characters that code page maps to. The static builders put waypoint fragments together
 * into GPX and LOC documents for the tests to write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WptConvert.Tests
{
    // A fresh temp folder holding a test's inputs; runs the built WptList.dll in it.
    class Folder
    {
        /// <summary>
        /// Windows-1252 decoder used by Read, set once by the static constructor after the
        /// code-page provider is registered.
        /// </summary>
        static readonly Encoding Ansi;
        /// <summary>
        /// A new GUID per instance gives every Folder its own directory.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "wptlist-" + Guid.NewGuid().ToString("N"));

        static Folder()
        {
            // Code page 1252 is not available from Encoding.GetEncoding on .NET Core until this
            // provider is registered, so these two lines must stay in this order.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(1252);
        }

        public Folder()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Dir, name), text, new UTF8Encoding(false));
        }

        public void Write(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(Dir, name), data);
        }

        public string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, name), Ansi);
        }

        public byte[] Bytes(string name)
        {
            return File.ReadAllBytes(Path.Combine(Dir, name));
        }

        // The first quoted field of each line of a CSV output: the waypoint's name.
        public string[] Names(string csv)
        {
            // Lines are split on LF only, so a trailing CR falls after the closing quote and does
            // not affect the match. A line with no quoted field yields an empty string, because a
            // failed match's group value is empty.
            return Read(csv).Split('\n').Where(l => l.Length > 0).Select(l => Regex.Match(l, "\"([^\"]*)\"").Groups[1].Value).ToArray();
        }

        public string Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WptList.dll"));
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe buffer
                // cannot block the child; standard error is not captured.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public static string Gpx(params string[] wpts)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<gpx xmlns=\"http://www.topografix.com/GPX/1/0\" xmlns:groundspeak=\"http://www.groundspeak.com/cache/1/0\" version=\"1.0\">\n" + string.Concat(wpts) + "</gpx>\n";
        }

        public static string Wpt(string name, string lat, string lon, string type, string inner = "")
        {
            // Inner markup goes between name and type, so a desc passed as inner follows the name
            // element.
            return string.Format("<wpt lat=\"{1}\" lon=\"{2}\"><name>{0}</name>{4}<type>{3}</type></wpt>\n", name, lat, lon, type, inner);
        }

        public static string Loc(params string[] waypoints)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<loc version=\"1.0\">\n" + string.Concat(waypoints) + "</loc>\n";
        }

        public static string LocWpt(string id, string text, string lat, string lon, string type, string link)
        {
            return string.Format("<waypoint><name id=\"{0}\"><![CDATA[{1}]]></name><coord lat=\"{2}\" lon=\"{3}\"/><type>{4}</type><link text=\"{5}\">http://x/{0}</link></waypoint>\n", id, text, lat, lon, type, link);
        }
    }
}
