/*
 * Runs the converter end to end: each test writes inputs into a fresh Folder, runs WptList.dll
 * with options and file names, then checks the console report and the files written. The output
 * file's extension chooses the format written, as the .gpx, .loc, .ov2, .csv and .txt outputs
 * show. xUnit builds a new instance for each test, so every test gets its own folder, which
 * Dispose removes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static WptConvert.Tests.Folder;

namespace WptConvert.Tests
{
    // One test per job of ../shared/JOBS.md, numbered as there, each running WptList.dll as a process.
    public class JobTests : IDisposable
    {
        // A disabled traditional cache with every field the program reads.
        const string GC1 = "<wpt lat=\"51.86873\" lon=\"4.49205\"><name>GC1</name><desc>Tiny cache</desc><cmt>say \"hi\"</cmt>"
            + "<url>http://x/GC1</url><urlname>Mill</urlname><sym>Geocache</sym><type>Geocache|Traditional Cache</type>"
            + "<groundspeak:cache available=\"False\"><groundspeak:short_description>Short &lt;b&gt;bold&lt;/b&gt;</groundspeak:short_description>"
            + "<groundspeak:long_description>Long</groundspeak:long_description><groundspeak:container>Micro</groundspeak:container>"
            + "<groundspeak:encoded_hints>under stone</groundspeak:encoded_hints></groundspeak:cache></wpt>\n";

        readonly Folder f = new Folder();

        /// <summary>
        /// Deletes the folder with all its inputs and outputs after each test.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(f.Dir, true);
        }

        [Fact]
        public void Job01_MergesAllInputsIntoOneFile()
        {
            f.Write("a.gpx", Gpx(GC1, Wpt("PK1", "51.5", "4.1", "Waypoint|Parking Area")));
            f.Write("b.loc", Loc(LocWpt("GC2", "Loc cache", "52.1", "5.2", "Multi-cache", "Cache Details")));

            string output = f.Run("out.gpx", "a.gpx", "b.loc");

            // Three waypoints come from two inputs of different formats: GC1 and PK1 from the GPX,
            // and GC2 from the LOC.
            Assert.Matches(@"Creating out\.gpx\s+3\r?\n", output);
            string gpx = f.Read("out.gpx");
            Assert.Contains("<name>GC1</name>", gpx);
            Assert.Contains("<name>PK1</name>", gpx);
            Assert.Contains("<name>GC2</name>", gpx);
        }

        [Fact]
        public void Job02_ReadsGpxFields()
        {
            f.Write("a.gpx", Gpx(GC1));

            f.Run("out.loc", "a.gpx");

            string loc = f.Read("out.loc");
            // The GPX desc becomes the LOC name text, and coordinates get nine decimals, so
            // 51.86873 appears as 51.868730000.
            Assert.Contains("<name id=\"GC1\">Tiny cache</name>", loc);
            Assert.Contains("<coord lat=\"51.868730000\" lon=\"4.492050000\">", loc);
            // The "Geocache|" prefix of the GPX type is dropped, and the urlname Mill becomes the
            // link text.
            Assert.Contains("<type>Traditional Cache</type>", loc);
            Assert.Contains("<link text=\"Mill\">http://x/GC1</link>", loc);
        }

        [Fact]
        public void Job03_ReadsLocAndRebuildsItAsGpx()
        {
            f.Write("b.loc", Loc(LocWpt("GC2", "Loc cache", "52.1", "5.2", "Multi-cache", "Cache Details"),
                LocWpt("GC3", "Other", "52.3", "5.4", "Unknown", "Own text")));

            f.Run("out.gpx", "b.loc");

            string gpx = f.Read("out.gpx");
            Assert.Contains("<wpt lat=\"52.100000000\" lon=\"5.200000000\">", gpx);
            // A LOC waypoint fills both desc and urlname from its name text, replacing the link
            // text "Cache Details"; the URL comes from the link's content, and the type gains the
            // "Geocache|" prefix.
            Assert.Contains("<name>GC2</name>\n    <desc>Loc cache</desc>\n    <url>http://x/GC2</url>\n    <urlname>Loc cache</urlname>\n    <sym>Geocache</sym>\n    <type>Geocache|Multi-cache</type>", gpx);
            // GC3's link text "Own text" is kept as its urlname, and its type "Unknown" becomes
            // "Unknown Cache".
            Assert.Contains("<urlname>Own text</urlname>", gpx);
            Assert.Contains("<type>Geocache|Unknown Cache</type>", gpx);
        }

        /// <summary>
        /// Builds one type-2 OV2 record: a type byte, an Int32 record length, the longitude, the
        /// latitude, then the name bytes. The length 13 + name.Length counts the type byte and
        /// three 4-byte ints, so a 5-byte name gives 18.
        /// </summary>
        static byte[] Ov2Point(int lon, int lat, byte[] name)
        {
            return new byte[] { 2 }.Concat(BitConverter.GetBytes(13 + name.Length)).Concat(BitConverter.GetBytes(lon))
                .Concat(BitConverter.GetBytes(lat)).Concat(name).ToArray();
        }

        [Fact]
        public void Job04_ReadsOv2PointsSkipsTypes0And1AndRefusesOthers()
        {
            // A type-0 record whose length field 8 covers its own 8 bytes, then a type-1 byte
            // followed by 20 zero bytes; neither may yield a point.
            byte[] skipped = new byte[] { 0, 8, 0, 0, 0, 9, 9, 9 }.Concat(new byte[] { 1 }).Concat(new byte[20]).ToArray();
            // Coordinates are stored as degrees times 100000, so 449205 becomes longitude 4.492050
            // and 5168817 becomes latitude 51.688170 in the CSV.
            byte[] point = Ov2Point(449205, 5168817, new byte[] { 0x43, 0x61, 0x66, 0xE9, 0 });
            // The trailing type-3 byte adds no point, because the run still reports 1 waypoint.
            f.Write("a.ov2", skipped.Concat(point).Concat(new byte[] { 3 }).ToArray());
            // An unknown type 9 after a valid point makes the file invalid, yet the point read
            // before it is still written.
            f.Write("bad.ov2", point.Concat(new byte[] { 9 }).ToArray());

            Assert.Matches(@"Creating out\.csv\s+1\r?\n", f.Run("out.csv", "a.ov2"));
            Assert.Equal("4.492050,51.688170,\"Caf\u00e9\"\n", f.Read("out.csv"));

            string output = f.Run("bad.csv", "bad.ov2");
            Assert.Matches(@"Processing bad\.ov2\s+Invalid file", output);
            Assert.Equal(new[] { "Caf\u00e9" }, f.Names("bad.csv"));
        }

        [Fact]
        public void Job05_ReadsCsvLines()
        {
            // The fields are longitude, latitude, a quoted name and an optional quoted comment;
            // the comma inside the quoted comment stays part of it.
            f.Write("a.csv", "4.49205,51.68817,\"W1\",\"A, comment\"\r\n-5.1,-52.2,\"W2\"\r\n");

            f.Run("out.gpx", "a.csv");

            string gpx = f.Read("out.gpx");
            Assert.Contains("<wpt lat=\"51.688170000\" lon=\"4.492050000\">\n    <name>W1</name>\n    <desc>A, comment</desc>", gpx);
            // A line without a comment gets a wpt holding only the name.
            Assert.Contains("<wpt lat=\"-52.200000000\" lon=\"-5.100000000\">\n    <name>W2</name>\n  </wpt>", gpx);

            // Written back to CSV, the comment keeps its text unchanged.
            f.Run("out.csv", "a.csv");
            // CSV output uses six decimals and LF line endings, although the input used CRLF.
            Assert.Equal("4.492050,51.688170,\"W1\",\"A, comment\"\n-5.100000,-52.200000,\"W2\"\n", f.Read("out.csv"));
        }

        [Fact]
        public void Job06_ReadsTxtCoordinatesInEveryForm()
        {
            f.Write("a.txt", "N 51\u00b0 52.124 E 4\u00b0 29.523;T1\r\nS 33 52 30 W 151 12 36;T2\r\nz 10,5 o 20.25;T3\r\nN -33\u00b0 52.500 E -151\u00b0 12.600;T4\r\n");

            f.Run("out.csv", "a.txt");

            // Degrees with decimal minutes give 51 + 52.124/60 = 51.868733. S 33 52 30 is degrees,
            // minutes and seconds: -(33 + 52/60 + 30/3600) = -33.875, and W negates the longitude.
            // Here z and o give south and east, and 10,5 takes the comma as a decimal point. In T4
            // the minus sign negates the whole value, minutes included: -(33 + 52.5/60) = -33.875.
            Assert.Equal("4.492050,51.868733,\"T1\"\n-151.210000,-33.875000,\"T2\"\n20.250000,-10.500000,\"T3\"\n-151.210000,-33.875000,\"T4\"\n", f.Read("out.csv"));
        }

        [Fact]
        public void Job07_WritesGpxInEachMode()
        {
            f.Write("a.gpx", Gpx(GC1));
            f.Write("b.csv", "5.1,52.2,\"W2\",\"c\"\r\n");

            f.Run("all.gpx", "a.gpx", "b.csv");
            string all = f.Read("all.gpx");
            // The bounds span both files, with the minimum from GC1 and the maximum from W2.
            Assert.Contains("<bounds minlat=\"51.868730000\" minlon=\"4.492050000\" maxlat=\"52.200000000\" maxlon=\"5.100000000\" />", all);
            Assert.Contains("<groundspeak:long_description>Long</groundspeak:long_description>", all);
            Assert.Contains("<wpt lat=\"52.200000000\" lon=\"5.100000000\">\n    <name>W2</name>\n    <desc>c</desc>", all);

            f.Run("/G=RG", "rg.gpx", "a.gpx");
            string reduced = f.Read("rg.gpx");
            // RG keeps the groundspeak block but empties long_description, while the container
            // stays.
            Assert.Contains("<groundspeak:long_description />", reduced);
            Assert.Contains("<groundspeak:container>Micro</groundspeak:container>", reduced);

            f.Run("/G=R", "r.gpx", "a.gpx");
            string folded = f.Read("r.gpx");
            // R folds the cache details into desc: the GPX desc, then Size= with the container, a
            // CRLF and the hints. The groundspeak element is dropped.
            Assert.Contains("<desc>Tiny cache Size=Micro\r\nunder stone</desc>", folded);
            Assert.DoesNotContain("groundspeak:cache", folded);

            f.Run("/G=NC", "nc.gpx", "a.gpx");
            // NC writes only the name inside each wpt.
            Assert.Contains("<wpt lat=\"51.868730000\" lon=\"4.492050000\">\n    <name>GC1</name>\n  </wpt>", f.Read("nc.gpx"));
        }

        [Fact]
        public void Job08_WritesLoc()
        {
            f.Write("a.csv", "5.1,52.2,\"W2\",\"c\"\r\n5.3,52.4,\"W3\"\r\n");
            f.Write("b.loc", Loc(LocWpt("GC2", "Loc cache", "52.1", "5.2", "Multi-cache", "Cache Details")));

            f.Run("out.loc", "a.csv", "b.loc");

            string loc = f.Read("out.loc");
            // A CSV comment becomes the LOC name text; without a comment, as for W3, the name is
            // used again.
            Assert.Contains("<name id=\"W2\">c</name>\n    <coord lat=\"52.200000000\" lon=\"5.100000000\">", loc);
            Assert.Contains("<name id=\"W3\">W3</name>", loc);
            // The waypoint read from the LOC keeps its CDATA text and its input precision, 52.1
            // rather than nine decimals, and its coord element closes itself.
            Assert.Contains("<name id=\"GC2\"><![CDATA[Loc cache]]></name>\n    <coord lat=\"52.1\" lon=\"5.2\" />\n    <type>Multi-cache</type>", loc);
        }

        [Fact]
        public void Job09_WritesOv2HeaderAndAnsiPoints()
        {
            f.Write("a.gpx", Gpx(Wpt("Caf\u00e9", "51.68817", "4.49205", "Geocache|Traditional Cache"), Wpt("W2", "52.2", "5.1", "Geocache|Multi-cache")));

            Assert.Matches(@"Creating out\.ov2\s+2\r?\n", f.Run("out.ov2", "a.gpx"));

            byte[] b = f.Bytes("out.ov2");
            Assert.Equal(1, b[0]);
            // After the type byte come five Int32s: the total file length, then 510000 and
            // 5220000, then 449205 and 5168817. That is the larger longitude and latitude pair,
            // then the smaller one, each times 100000.
            Assert.Equal(new[] { b.Length, 510000, 5220000, 449205, 5168817 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt32(b, 1 + 4 * i)));
            // Points start after the 21-byte header and keep input order; the first is 13 fixed
            // bytes plus a 5-byte name, hence Take(18).
            Assert.Equal(Ov2Point(449205, 5168817, new byte[] { 0x43, 0x61, 0x66, 0xE9, 0 }), b.Skip(21).Take(18));
            // The rest of the file is W2's record.
            Assert.Equal(Ov2Point(510000, 5220000, new byte[] { 0x57, 0x32, 0 }), b.Skip(39));
        }

        [Fact]
        public void Job10_WritesCsvCommentByMode()
        {
            f.Write("a.gpx", Gpx(GC1));
            var modes = new[] {
                ("N", ""), ("D", ",\"Tiny cache\""), ("U", ",\"Mill\""), ("C", ",\"say 'hi'\""), ("DC", ",\"Tiny cache\r\nsay 'hi'\""),
                ("I", ",\"Size=Micro\r\nunder stone\""), ("IS", ",\"Size=Micro\r\nunder stone\r\n- - - - -\r\nShort bold\"") };

            foreach (var (mode, comment) in modes)
            {
                f.Run("/C=" + mode, mode + ".csv", "a.gpx");
                Assert.Equal("4.492050,51.868730,\"GC1\"" + comment + "\n", f.Read(mode + ".csv"));
            }
        }

        [Fact]
        public void Job11_WritesTxtCarryingAFullMinute()
        {
            f.Write("a.gpx", Gpx(GC1, Wpt("W9", "51.999995", "4", "Geocache|Traditional Cache"),
                Wpt("W8", "-33.999995", "-4.999995", "Geocache|Traditional Cache")));

            f.Run("out.txt", "a.gpx");

            // Minutes are rounded to three decimals: 0.86873 × 60 = 52.1238, shown as 52.124. For
            // W9, 0.999995 × 60 = 59.9997 rounds to 60.000, which is carried into the degrees as
            // 52° 00.000. Negative values keep the N and E letters and put the sign on the
            // degrees, so -33.999995 becomes N -34° 00.000.
            Assert.Equal("N 51\u00b0 52.124 E 4\u00b0 29.523 ; GC1\nN 52\u00b0 00.000 E 4\u00b0 00.000 ; W9\nN -34\u00b0 00.000 E -5\u00b0 00.000 ; W8\n", f.Read("out.txt"));
        }

        [Fact]
        public void Job12_ComposesNamesFromLetters()
        {
            f.Write("a.gpx", Gpx(GC1, Wpt("PK1", "51.5", "4.1", "Waypoint|Parking Area", "<desc>Parking</desc>")));

            f.Run("/NAME=NDXS", "ndxs.csv", "a.gpx");
            // For the disabled GC1 the letters add its desc, a ~ and the container in brackets;
            // PK1, which has no cache data, gets only its name and desc.
            Assert.Equal(new[] { "GC1 Tiny cache ~ [Micro]", "PK1 Parking" }, f.Names("ndxs.csv"));

            // Lower-case letters count; an empty result falls back to the plain name.
            f.Run("/n=u", "u.txt", "a.gpx");
            // GC1's name becomes its urlname Mill, while PK1 has no urlname. Its coordinates 51.5
            // and 4.1 show as 30.000 and 06.000 minutes.
            Assert.EndsWith("; Mill\nN 51\u00b0 30.000 E 4\u00b0 06.000 ; PK1\n", f.Read("u.txt"));
        }

        const string Kinds = "Traditional Cache,Multi-cache,Unknown Cache,Earthcache,Wherigo Cache,Letterbox Hybrid,Event Cache,"
            + "Mega-Event Cache,Cache In Trash Out Event,Webcam Cache,Virtual Cache,Project APE Cache";

        // One cache of each kind, named by its place in Kinds, a parking area P and a CSV waypoint X.
        void WriteAllKinds()
        {
            // Caches are named by their index in Kinds, so C6 is Event Cache and C11 is Project
            // APE Cache.
            f.Write("a.gpx", Gpx(Kinds.Split(',').Select((k, i) => Wpt("C" + i, "51", "4", "Geocache|" + k))
                .Append(Wpt("P", "51", "4", "Waypoint|Parking Area")).ToArray()));
            f.Write("b.csv", "4,51,\"X\"\r\n");
        }

        [Fact]
        public void Job13_SplitsByType()
        {
            WriteAllKinds();

            // The five outputs are, in order: traditional, multi, unknown, earthcache and
            // everything else. The typeless CSV waypoint X goes with traditional, and the parking
            // area goes with the rest.
            f.Run("/SPLIT", "t.csv", "m.csv", "y.csv", "e.csv", "r.csv", "a.gpx", "b.csv");
            Assert.Equal(new[] { "C0", "X" }, f.Names("t.csv"));
            Assert.Equal(new[] { "C1" }, f.Names("m.csv"));
            Assert.Equal(new[] { "C2" }, f.Names("y.csv"));
            Assert.Equal(new[] { "C3" }, f.Names("e.csv"));
            Assert.Equal(new[] { "C4", "C5", "C6", "C7", "C8", "C9", "C10", "C11", "P" }, f.Names("r.csv"));

            string[] outs = Enumerable.Range(0, 10).Select(i => "s" + i + ".csv").ToArray();
            f.Run(new[] { "/SPLIT2" }.Concat(outs).Concat(new[] { "a.gpx", "b.csv" }).ToArray());
            // Of the ten outputs, event, mega-event and CITO share the seventh file, and the last
            // takes Project APE together with the parking area.
            Assert.Equal(new[] { "C0 X", "C1", "C2", "C3", "C4", "C5", "C6 C7 C8", "C9", "C10", "C11 P" }, outs.Select(o => string.Join(" ", f.Names(o))));

            f.Run("/SPLITW", "c.csv", "w.csv", "a.gpx", "b.csv");
            // The twelve caches plus X land in the first file, and only the parking area in the
            // second.
            Assert.Equal(13, f.Names("c.csv").Length);
            Assert.Equal(new[] { "P" }, f.Names("w.csv"));
        }

        [Fact]
        public void Job14_KeepsOnlyParkingAreas()
        {
            WriteAllKinds();

            // Only P is kept: every cache and the typeless CSV point X are dropped.
            Assert.Matches(@"Creating p\.csv\s+1\r?\n", f.Run("/PARKING", "p.csv", "a.gpx", "b.csv"));
            Assert.Equal(new[] { "P" }, f.Names("p.csv"));
        }

        [Fact]
        public void Job15_SplitsAtLatitudeOrLongitude()
        {
            f.Write("a.csv", "4.6,51.7,\"A\"\r\n4.5,51.6,\"B\"\r\n4.4,51.5,\"C\"\r\n");

            f.Run("/NS", "n.csv", "s.csv", "51.6", "a.csv");
            Assert.Equal(new[] { "A" }, f.Names("n.csv"));
            // B lies exactly on 51.6 and goes to the second file, so a latitude equal to the
            // threshold counts as south.
            Assert.Equal(new[] { "B", "C" }, f.Names("s.csv"));

            f.Run("/EW", "e.csv", "w.csv", "4.5", "a.csv");
            Assert.Equal(new[] { "A" }, f.Names("e.csv"));
            // Likewise B at exactly 4.5 goes to the second, western file.
            Assert.Equal(new[] { "B", "C" }, f.Names("w.csv"));

            // Without a threshold the split falls at 0 and the first file is still read.
            f.Run("/NS", "n0.csv", "s0.csv", "a.csv");
            // All three latitudes are above 0, so all of them land in n0.csv.
            Assert.Equal(new[] { "A", "B", "C" }, f.Names("n0.csv"));
        }

        [Fact]
        public void Job16_SplitsAlongTheHaringvliet()
        {
            // Pairs just north and south of the border, west of E1, on each segment and east of E3.
            f.Write("a.csv", "3.5,51.87,\"N1\"\r\n3.5,51.86,\"S1\"\r\n4.24136,51.78,\"N2\"\r\n4.24136,51.77,\"S2\"\r\n"
                + "4.7,51.74,\"N3\"\r\n4.7,51.72,\"S3\"\r\n5.5,51.79,\"N4\"\r\n5.5,51.77,\"S4\"\r\n");

            // Each N and S pair shares a longitude and differs only in latitude, which checks the
            // line from both sides at each place.
            f.Run("/HV", "n.csv", "s.csv", "a.csv");

            Assert.Equal(new[] { "N1", "N2", "N3", "N4" }, f.Names("n.csv"));
            Assert.Equal(new[] { "S1", "S2", "S3", "S4" }, f.Names("s.csv"));
        }

        [Fact]
        public void Job17_KeepsOrReplacesDuplicates()
        {
            f.Write("a.csv", "4.0,51.0,\"D\"\r\n");
            f.Write("b.csv", "5.0,52.0,\"D\"\r\n6.0,53.0,\"E\"\r\n");

            // K keeps the first D from a.csv, so b.csv adds only E and replaces nothing.
            Assert.Matches(@"b\.csv\s+Waypoints:\s+2\s+Added:\s+1\s+Replaced:\s+0", f.Run("/V=W", "/D=K", "k.csv", "a.csv", "b.csv"));
            Assert.StartsWith("4.000000,51.000000,\"D\"", f.Read("k.csv"));

            // R lets the D from b.csv replace the earlier one, so the output starts with its
            // coordinates.
            Assert.Matches(@"b\.csv\s+Waypoints:\s+2\s+Added:\s+1\s+Replaced:\s+1", f.Run("/V=W", "/DUP=R", "r.csv", "a.csv", "b.csv"));
            Assert.StartsWith("5.000000,52.000000,\"D\"", f.Read("r.csv"));
        }

        [Fact]
        public void Job18_LeavesFoundCachesOut()
        {
            f.Write("myfounds.gpx", Gpx(Wpt("F1", "0", "0", "")));
            f.Write("a.gpx", Gpx(Wpt("F1", "51", "4", "Geocache|Traditional Cache"), Wpt("F2", "51", "4", "Geocache|Traditional Cache"),
                Wpt("S", "51", "4", "Geocache|Traditional Cache", "<sym>Geocache Found</sym>"), Wpt("K", "51", "4", "Geocache|Traditional Cache")));
            f.Write("b.loc", Loc(LocWpt("L1", "x", "52", "5", "Geocache Found", "t"), LocWpt("L2", "y", "52", "5", "Traditional Cache", "t")));

            // Only mycaches.gpx is missing: it is the file named, and myfounds.gpx still counts.
            Assert.Contains("File mycaches.gpx not found", f.Run("/NF", "out.csv", "a.gpx", "b.loc"));
            // F1 is listed in myfounds.gpx, S has the Geocache Found symbol and L1 has the
            // Geocache Found LOC type, so all three are left out.
            Assert.Equal(new[] { "F2", "K", "L2" }, f.Names("out.csv"));

            f.Write("mycaches.gpx", Gpx(Wpt("F2", "0", "0", "")));
            // Once mycaches.gpx exists and lists F2, F2 is left out as well, here through the long
            // option name.
            Assert.DoesNotContain("not found", f.Run("/NOTFOUND", "out.gpx", "a.gpx", "b.loc"));
            string gpx = f.Read("out.gpx");
            Assert.Contains("<name>K</name>", gpx);
            Assert.Contains("<name>L2</name>", gpx);
            Assert.DoesNotContain("<name>F", gpx);
            Assert.DoesNotContain("<name>S</name>", gpx);
            Assert.DoesNotContain("<name>L1</name>", gpx);
        }

        [Fact]
        public void Job19_ReportsPerFile()
        {
            f.Write("a.gpx", Gpx(Wpt("A", "51", "4", "")));
            f.Write("big.gpx", Gpx(Enumerable.Range(0, 981).Select(i => Wpt("B" + i, "51", "4", "")).ToArray()));

            // Without a verbose option only the file name is reported, followed directly by the
            // Creating line.
            Assert.Matches(@"Processing a\.gpx\s*\r?\nCreating", f.Run("out.csv", "a.gpx"));
            Assert.Matches(@"a\.gpx\s+Waypoints:\s+1\s+Added:\s+1\s+Replaced:\s+0", f.Run("/VERBOSE=W", "out.csv", "a.gpx"));

            string output = f.Run("/V=G", "/ST", "out.csv", "a.gpx", "big.gpx");
            // /V=G prints a mark after each count: a space for a.gpx and "!" for the 981 waypoints
            // of big.gpx. /ST adds the elapsed time.
            Assert.Matches(@"a\.gpx\s+Waypoints:\s+1 \s+Added", output);
            Assert.Matches(@"big\.gpx\s+Waypoints:\s+981 !\s+Added:\s+981", output);
            Assert.Matches(@"Elapsed \d+ seconds", output);
        }

        [Fact]
        public void Job20_FixUtfRepairsUtf8ReadAsAnsi()
        {
            // The desc holds the two characters that the UTF-8 bytes of é become when they are
            // read as Windows-1252.
            f.Write("a.gpx", Gpx(Wpt("GC1", "51", "4", "", "<desc>Caf\u00c3\u00a9</desc>")));

            f.Run("/FIXUTF", "/NAME=ND", "fixed.csv", "a.gpx");
            f.Run("/NAME=ND", "kept.csv", "a.gpx");

            // With /FIXUTF the desc is repaired before the name is composed; without it the text
            // passes through unchanged.
            Assert.Equal(new[] { "GC1 Caf\u00e9" }, f.Names("fixed.csv"));
            Assert.Equal(new[] { "GC1 Caf\u00c3\u00a9" }, f.Names("kept.csv"));
        }

        [Fact]
        public void Job21_ReportsErrors()
        {
            f.Write("broken.gpx", "<gpx><wpt");
            f.Write("nolat.gpx", Gpx("<wpt lon=\"4\"><name>A</name></wpt>"));

            // With only an output file the arguments are refused.
            Assert.EndsWith("Incorrect number of parameters.\n", f.Run("out.csv"));
            // /SPLIT needs five outputs and an input, so four names are not enough.
            Assert.EndsWith("Error : not enough files entered\n", f.Run("/SPLIT", "a.csv", "b.csv", "c.csv", "d.csv"));

            // The unknown option is reported but the run goes on. Each input that fails is
            // reported and skipped, leaving 0 waypoints written.
            string output = f.Run("/BOGUS", "out.csv", "broken.gpx", "nolat.gpx");
            Assert.Contains("Unknown option", output);
            Assert.Matches(@"Processing broken\.gpx\s+Error loading file \(", output);
            Assert.Matches(@"Processing nolat\.gpx\s+Error processing waypoints", output);
            Assert.Matches(@"Creating out\.csv\s+0", output);
        }
    }
}
