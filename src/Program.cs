/*
 * Reads waypoints from GPX, LOC, OV2, CSV and TXT files, sorts them into in-memory lists and
 * writes each list the work mode uses to an output file whose extension picks the format. Main
 * parses options and file names, can load found-cache GPX files into LijstjeFound, then calls an
 * Import method for each file matching an input pattern; each import turns records into a name,
 * latitude, longitude and optional XML node and passes them to AddWaypoint, which picks a list by
 * work mode, and on to AddWaypointLijstje, which settles duplicate names. ExportFile then sends
 * each list to ExportGpx, ExportLoc, ExportOv2, ExportCsv or ExportTxt, which draw on
 * GetInfoFromXml, CalcOv2Naam and the coordinate helpers. All state is static: option fields set
 * while parsing arguments, the lists, the per-file counters, and ErrorStr, which callers clear
 * before an import or export and read afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;


namespace WptConvert
{
    /// <summary>
    /// Holds the whole tool as static members; nothing is instantiated, and Main drives every step
    /// from argument parsing to export.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Written as the creator attribute and name header of GPX output, the src attribute of LOC
        /// output, and in the start-up banner.
        /// </summary>
        private const string InternalName = "WptList";
        /// <summary>
        /// Shown only in the start-up banner that Main prints.
        /// </summary>
        private const string InternalVersion = "V1.12";

        /// <summary>
        /// Per-input-file counters: Count rises on every AddWaypointLijstje call, New on each name
        /// inserted for the first time, Replaced on each name overwritten under replace mode. Main
        /// zeroes all three before each input file and prints them in the W and G verbose modes.
        /// ImportGpxFounds also raises them, but the per-file reset in Main comes after the found
        /// lists are loaded.
        /// </summary>
        private static int Count = 0;
        private static int New = 0;
        private static int Replaced = 0;

        /// <summary>
        /// Error channel shared by the import and export methods: they store a message and return
        /// false or 0 instead of throwing. Callers clear it before a call and print it afterwards,
        /// so a message from one file never appears under the next.
        /// </summary>
        private static string ErrorStr;

        // Modes of operation
        private enum WorkMode
        {
            /// <summary>
            /// Every waypoint goes to LijstjeTrad and one output file; used when no mode option is
            /// given.
            /// </summary>
            SINGLE,
            /// <summary>
            /// /SPLIT: traditional, multi, mystery, earth and all other types go to five outputs in
            /// that order.
            /// </summary>
            TYPES,
            /// <summary>
            /// /SPLIT2: ten outputs; the three event kinds share one list, and types without a list
            /// of their own go to the last output.
            /// </summary>
            TYPES2,
            /// <summary>
            /// /SPLITW: caches go to the first output and the six additional waypoint kinds, such
            /// as parking or stages, to the second.
            /// </summary>
            TYPESW,
            /// <summary>
            /// Keeps only parking-area waypoints; every other waypoint is dropped without being
            /// stored or counted.
            /// </summary>
            PARKING,
            /// <summary>
            /// /NS: splits by latitude against SplitCoord into two outputs.
            /// </summary>
            NZ_COORD,
            /// <summary>
            /// /EW: splits by longitude against SplitCoord into two outputs.
            /// </summary>
            EW_COORD,
            /// <summary>
            /// /HV: splits by which side of the border line through N1, E1 to N3, E3 a waypoint
            /// lies.
            /// </summary>
            HARINGVLIET
        }
        /// <summary>
        /// Set by the last mode option on the command line; it fixes both how AddWaypoint routes
        /// waypoints and how many leading file names Main treats as outputs.
        /// </summary>
        private static WorkMode MyWorkMode = WorkMode.SINGLE;

        // Modes of operation
        private enum Ov2NameMode
        {
            OV2MODE_NAME,
            OV2MODE_DESC,
            OV2MODE_URL,
            OV2MODE_NAMEDESC,
            OV2MODE_NAMEURL
        }
        /// <summary>
        /// Letter string from /N or /NAME, upper-cased by Main; CalcOv2Naam walks it to build OV2,
        /// CSV and TXT captions. The default "N" gives the bare waypoint name.
        /// </summary>
        private static string MyOv2NameMode = "N";

        // Modes of operation
        private enum WpAddMode
        {
            WPADD_KEEPORG,
            WPADD_REPLACE,
            WPADD_ALLOWDUPS
        }
        /// <summary>
        /// Decides in AddWaypointLijstje what happens when a name is already in the target list;
        /// the default keeps the entry that came first.
        /// </summary>
        private static WpAddMode MyWpAddMode = WpAddMode.WPADD_KEEPORG;

        // Special GPX transformations
        private enum GpxInfoMode
        {
            /// <summary>
            /// /G=A: GPX waypoints are copied whole into a GPX output.
            /// </summary>
            GPXINFO_ALL,
            /// <summary>
            /// /G=RG: short and long descriptions, logs and travel bugs are emptied before the node
            /// is copied.
            /// </summary>
            GPXINFO_REDUCED,
            /// <summary>
            /// /G=R: container size and hints are merged into &lt;desc&gt; and the
            /// groundspeak:cache element is removed.
            /// </summary>
            GPXINFO_REDUCED2,
            /// <summary>
            /// /G=NC: only name and coordinates are written.
            /// </summary>
            GPXINFO_NAMECOORDS
        }
        /// <summary>
        /// Used only in ExportGpx and only for waypoints that were read from GPX.
        /// </summary>
        private static GpxInfoMode MyGpxInfoMode = GpxInfoMode.GPXINFO_ALL;
        
        // Output options
        private enum VerboseMode
        {
            /// <summary>
            /// /V=F: one line per input file, plus its error if any.
            /// </summary>
            FILES,
            /// <summary>
            /// /V=W: one line per input file with the waypoint, added and replaced counts.
            /// </summary>
            WAYPOINTS,
            /// <summary>
            /// /V=G: like W, and marks large files with '!'.
            /// </summary>
            GEOCACHING
        }
        /// <summary>
        /// Controls only the per-file lines Main prints during import.
        /// </summary>
        private static VerboseMode MyVerboseMode = VerboseMode.FILES;

        // CSV comment mode
        private enum CsvCommentMode
        {
            /// <summary>
            /// /C=N, and any /C value that is not recognised: no fourth CSV field.
            /// </summary>
            NONE,
            /// <summary>
            /// /C=D: the GPX &lt;desc&gt;, or the LOC &lt;name&gt; text.
            /// </summary>
            DESC,
            /// <summary>
            /// /C=U: the GPX &lt;urlname&gt;, or the LOC link caption.
            /// </summary>
            URLNAME,
            /// <summary>
            /// /C=C: the GPX &lt;cmt&gt;; empty for LOC input.
            /// </summary>
            CMT,
            /// <summary>
            /// /C=DC: description and cmt on two lines; LOC input gives the description only.
            /// </summary>
            DESCCMT,
            /// <summary>
            /// /C=I: container size and hints from the GPX cache data; empty for LOC input.
            /// </summary>
            INFO,
            /// <summary>
            /// /C=IS: like I, then a dashed line and the short description with HTML removed; empty
            /// for LOC input.
            /// </summary>
            INFOSHORT
        }
        /// <summary>
        /// Used only in ExportCsv, and only for GPX and LOC input.
        /// </summary>
        private static CsvCommentMode MyCsvCommentMode = CsvCommentMode.NONE;

        // Other options
        private static bool FixUtf8;
        /// <summary>
        /// /NF: waypoints marked found, by their GPX &lt;sym&gt;, their LOC &lt;type&gt; or a name
        /// in LijstjeFound, are left out of exports, and Main loads the found lists before any
        /// input.
        /// </summary>
        private static bool FilterNotFound;
        /// <summary>
        /// True when the name mode contains X; together with TagSize it makes GetInfoFromXml read
        /// the available attribute.
        /// </summary>
        private static bool TagDisabled;
        /// <summary>
        /// True when the name mode contains S; it also makes GetInfoFromXml fetch the container
        /// size for the bracketed caption part.
        /// </summary>
        private static bool TagSize;
        /// <summary>
        /// /ST: Main prints the run time in whole seconds after all exports.
        /// </summary>
        private static bool ShowTime;

        // Split coordinates
        private static double SplitCoord = 0;

        // Haringvliet bounds
        /// <summary>
        /// Border points as latitude N and longitude E in decimal degrees, ordered west to east;
        /// the border test in AddWaypoint relies on E1 &lt; E2 &lt; E3.
        /// </summary>
        private static double N1 = 51.86873; private static double E1 = 3.99067;
        /// <summary>
        /// Middle point where the border bends, so AddWaypoint uses slope f1 west of E2 and f2 east
        /// of it.
        /// </summary>
        private static double N2 = 51.68817; private static double E2 = 4.49205;
        private static double N3 = 51.78038; private static double E3 = 4.96178;
        /// <summary>
        /// Slope of the first border segment in degrees latitude per degree longitude: -0.18056 /
        /// 0.50138, about -0.36013, so the border drops going east. Static field initializers run
        /// in declaration order, which is why these lines must stay below the points they read;
        /// above them the points would still be 0.
        /// </summary>
        private static double dN1 = N2-N1; private static double dE1 = E2-E1; private static double f1 = dN1 / dE1;
        /// <summary>
        /// Slope of the second segment: 0.09221 / 0.46973, about 0.19630, so the border rises again
        /// east of E2.
        /// </summary>
        private static double dN2 = N3-N2; private static double dE2 = E3-E2; private static double f2 = dN2 / dE2;
        /// <summary>
        /// Scratch result of the border test in AddWaypoint, reset to false at the start of every
        /// test.
        /// </summary>
        private static bool ChooseNorth = false;


        //
        // Waypoint types
        //
        private enum WpType
        {
            /// <summary>
            /// Also the result for any unknown or missing type text, so untyped GPX and LOC
            /// waypoints count as final locations.
            /// </summary>
            WPTYPE_FINAL,
            WPTYPE_PARKING,
            WPTYPE_WP,
            WPTYPE_REF,
            WPTYPE_QUESTION,
            WPTYPE_TRAILHEAD,
            /// <summary>
            /// Cache kinds start here; TYPESW sends this one and every later value to its first
            /// output.
            /// </summary>
            WPTYPE_GEOCACHE_TRAD,
            WPTYPE_GEOCACHE_MULTI,
            WPTYPE_GEOCACHE_MYSTERY,
            WPTYPE_GEOCACHE_VIRTUAL,
            WPTYPE_GEOCACHE_EARTH,
            WPTYPE_GEOCACHE_WEBCAM,
            WPTYPE_GEOCACHE_LETTER,
            WPTYPE_GEOCACHE_EVENT,
            WPTYPE_GEOCACHE_MEVENT,
            WPTYPE_GEOCACHE_TEVENT,
            WPTYPE_GEOCACHE_WHERIGO,
            WPTYPE_GEOCACHE_LOCLES,
            WPTYPE_GEOCACHE_APE,
            WPTYPE_GEOCACHE_MAZE
        }

        //
        // Input formats
        //
        private enum InputType
        {
            /// <summary>
            /// Waypoint.Xml holds the &lt;wpt&gt; node from the input document.
            /// </summary>
            GPX,
            /// <summary>
            /// Waypoint.Xml holds the &lt;waypoint&gt; node from the input document.
            /// </summary>
            LOC,
            /// <summary>
            /// No Xml, and the comment is empty.
            /// </summary>
            OV2,
            /// <summary>
            /// No Xml; Comment holds the fourth CSV field.
            /// </summary>
            CSV,
            /// <summary>
            /// No Xml, and the comment is empty.
            /// </summary>
            TXT
        }

        /// <summary>
        /// One imported point. As a struct it is boxed into the ListDictionary on Add, so later
        /// changes to a local copy never reach a stored entry; Xml is a reference, though, so edits
        /// ExportGpx makes to it change the stored node.
        /// </summary>
        private struct Waypoint
        {
            /// <summary>
            /// Format of the file the point came from; every export branches on it.
            /// </summary>
            public InputType Type;
            /// <summary>
            /// Key in the lists; duplicate handling and the found-list check compare it exactly,
            /// case included.
            /// </summary>
            public string Name;
            /// <summary>
            /// Latitude in decimal degrees, negative for south.
            /// </summary>
            public double NorthVal;
            /// <summary>
            /// Longitude in decimal degrees, negative for west.
            /// </summary>
            public double EastVal;
            /// <summary>
            /// Only ImportCsv fills it with text; the other imports pass an empty comment.
            /// </summary>
            public string Comment;
            /// <summary>
            /// Null for OV2, CSV and TXT points; exports check Type before touching it.
            /// </summary>
            public XmlNode Xml;
        }

        private static double ToDouble(string val)
        {
            double v;
            string t = "";
            // Only the first character of the culture's decimal separator is used.
            char repl = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            char repl2 = (repl == '.') ? ',' : '.';

            foreach (char ch in val)
            {
                if (ch == repl2)
                {
                    t += repl;
                }
                else
                {
                    t += ch;
                }
            }

            try
            {
                v = Convert.ToDouble( t );
            }
            catch
            {
                v = 0;
            }

            return (v);
        }

        /// <summary>
        /// Truncates toward zero: 3.7 gives 3 and -3.7 gives -3, where Math.Floor would give -4.
        /// FormatCoordinate relies on this so the degree part of -51.5 is -51 and the fraction it
        /// formats is 0.5, not the complement.
        /// </summary>
        private static int vloer( double input )
        {
            if (input > 0)
            {
                return (int)Math.Floor(input);
            }
            else
            {
                return (int)Math.Ceiling( input );
            }
        }

        // Round double number
        private static double RoundFp( double input, int len )
        {
            // Rounds to len decimals by scaling with 10^len, adding 0.5 and truncating:
            // RoundFp(29.52304, 3) takes vloer(29523.54) = 29523 and returns 29.523. The scale is
            // held in an int, so len has to stay below 10.
            int l = (int)Math.Pow( 10, len );
            double r = input;

            r = vloer( r * l + 0.5 );
            r = r / l;
            return (r);
        }

        // Strip html-tags from HTML string
        private static string Html2Text( string str )
        {
            // State, 0 = start, 1 = found start
            int state = 0;
            // Turns an HTML fragment into plain text with a two-state scan: outside a tag
            // characters are copied, from '<' up to the next '>' they are dropped. Entities such
            // as &amp; stay as they are here; ExportCsv decodes them later through UtfEncode.
            string newstr = "";

            // Existing line breaks are removed first so the only breaks left are those made from
            // <br> next; doing it after the replacement would wipe those too. Only the exact
            // lower-case forms "<br>" and "<br />" become breaks: "a<br>b<i>c</i>" gives "a", a
            // line break, then "bc".
            str = str.Replace("\r\n", "");
            str = str.Replace("<br>", "\r\n");
            str = str.Replace("<br />", "\r\n");

            foreach (char ch in str)
            {
                switch (state)
                {
                    case 0:
                        // A '>' outside a tag is kept as text, and a '<' without a closing '>'
                        // drops everything after it.
                        if (ch == '<')
                        {
                            state = 1;
                        }
                        else
                        {
                            newstr += ch;
                        }
                        break;
                    case 1:
                        if (ch == '>')
                        {
                            state = 0;
                        }
                        break;
                        
                }
            }

            return (newstr);
        }

        // Split CSV line
        private static int SplitCsv( string csv, ref string[] array, char sep )
        {
            // State, 0 = start, 1 = found begin '"'
            int state = 0;
            // Splits one CSV line on sep, while double quotes protect separators between them; the
            // quotes stay in the field and ImportCsv strips them. For 4.49,51.68,"A, B","x" the
            // array gets 4.49, 51.68, "A, B" and "x" with their quotes, and 4 is returned. The
            // result is the number of separators plus one, even when the last field is empty.
            // Fields go into the caller's array by index, so a line with more fields than the
            // array holds throws.
            string substr = "";
            int elements = 0;

            foreach (char ch in csv)
            {
                switch (state)
                {
                    case 0:
                        // A separator only splits outside quotes.
                        if (ch == sep)
                        {
                            // New field
                            array.SetValue( substr, elements++ );
                            substr = "";
                        }
                        else
                        {
                            if (ch == '"')
                            {
                                state = 1;
                                substr += ch;
                            }
                            else
                            {
                                substr += ch;
                            }
                        }
                        break;
                    case 1:
                        // A quote in state 1 closes the quoted part; a doubled quote closes and
                        // reopens it at once, so both characters stay in the field.
                        if (ch == '"')
                        {
                            state = 0;
                            substr += ch;
                        }
                        else
                        {
                            substr += ch;
                        }
                        break;

                }
            }

            // A trailing field is stored only when it has text; an empty last field leaves its
            // slot as it was, which is null for a fresh array.
            if (substr.Length > 0)
            {
                array[elements] = substr;
            }

            return (elements + 1);
        }

        /// <summary>
        /// Formats decimal degrees as degrees and decimal minutes with three decimals, the form
        /// ExportTxt writes and ParseCoords reads back: 4.49205 gives 4° 29.523. Degrees are not
        /// padded, minutes get two digits and the thousandths three.
        /// </summary>
        private static string FormatCoordinate(double val)
        {
            string s;
            int degree;
            double d;
            int mi, se;

            // Truncation keeps the sign on degree and makes d the positive fraction. The sign is
            // printed separately because -0.5 has degree 0, which carries no sign, and so prints
            // as -0° 30.000.
            degree = vloer(val);
            d = Math.Abs(val - degree);
            d = RoundFp(d * 60.0, 3);
            // Rounding can reach a full 60 minutes. For example, 51.999995 gives 59.9997, which
            // rounds to 60.000. The full minute is carried into the degree, away from zero, so the
            // output reads 52° 00.000, not 51° 60.000, and -51.999995 gives -52° 00.000.
            if (d == 60.0)
            {
                d = 0;
                degree += (val < 0) ? -1 : 1;
            }
            // mi is the whole minutes, se the thousandths rounded once more: for d = 29.523, 1000
            // * 0.523 + 0.5 truncates to 523.
            mi = (int)d;
            se = (int)(1000 * (d - mi) + 0.5);

            s = string.Format("{0}{1}° {2:D2}.{3:D3}", ((val < 0) ? "-" : ""),Math.Abs(degree), mi, se);

            return s;
        }

        // Check character is a number or a decimal separator
        private static bool IsNumeric(char ch)
        {
            // Digits and both decimal marks belong to a number, so "41.290" and "41,290" each stay
            // one token in ParseCoords; '-' does not, and is handled in idle state.
            if (((ch >= '0') && (ch <= '9')) || (ch == '.') || (ch == ','))
            {
                return (true);
            }
            return (false);
        }

        // State
        // Statemachine
        /// <summary>
        /// Scanner state: idle between numbers or inside one.
        /// </summary>
        private enum STATE1
        {
           STATE1_IDLE,
           STATE1_NUMERIC,
           STATE1_FINISHED
        } ;

        // Statemachine
        /// <summary>
        /// Which component the next number fills.
        /// </summary>
        private enum STATE2
        {
           STATE2_DEG,
           STATE2_MIN,
           STATE2_SEC
        } ;

        // Statemachine
        /// <summary>
        /// Which coordinate the components are being collected for.
        /// </summary>
        private enum STATE3
        {
           STATE3_NORTH,
           STATE3_EAST
	    } ;

        // Parse coordinates string
        private static void ParseCoords(string tekst, ref double Nval, ref double Eval)
        {
            // Reads a latitude and longitude from free text. N, S and Z start the north part, O, E
            // and W the east part; S, Z, W or a '-' before a number make that part negative. Up to
            // three numbers per part fill degrees, minutes and seconds, and a number with a
            // decimal mark in the first or second slot ends the part, so "51.68817" is complete
            // alone while "51 41.290" is degrees and minutes. Both outputs start at 0 and stay 0
            // when nothing is found.
            int len;
            int pos;
            string substr = "";
            double VN, VE, VZ;
            STATE1 state = STATE1.STATE1_IDLE;
            STATE2 numstate = STATE2.STATE2_DEG;
            STATE3 coordstate = STATE3.STATE3_NORTH;
            bool ZoneNorth;
            bool ZoneEast;
            bool yes;

            VN = 0;
            VE = 0;
            VZ = 0;
            Nval = 0;
            Eval = 0;

            ZoneEast = false;
            ZoneNorth = false;

            // Upper-casing lets lower-case letters select the parts too.
            tekst = tekst.ToUpper();

            // First scan entire string
            len = tekst.Length;
            // Trace for "N 51° 41.290 E 004° 29.523": 51 ends at '°' as degrees; 41.290 has a
            // decimal mark, so Nval becomes 51 + 41.29 / 60 = 51.68817 and the scan moves to east.
            // 'E' keeps Nval because it is not 0; 004 becomes degrees, and 29.523 is still open
            // when the text ends, so the code after the loop stores it as minutes and Eval becomes
            // 4 + 29.523 / 60 = 4.49205.
            for (pos = 0; pos < len; pos++)
            {
                char ch = tekst[pos];

                switch (state)
                {
                    case STATE1.STATE1_FINISHED:
                        break;
                    case STATE1.STATE1_IDLE:
                        switch (ch)
                        {
                            case 'N':
                            case 'S':
                            case 'Z':
                                if ((ch == 'S') || (ch == 'Z'))
                                {
                                    ZoneNorth = true;
                                }
                                else
                                {
                                    ZoneNorth = false;
                                }
                                // A hemisphere letter throws away any numbers read so far that had
                                // not yet completed a part.
                                numstate = STATE2.STATE2_DEG;
                                coordstate = STATE3.STATE3_NORTH;
                                VN = 0;
                                VE = 0;
                                VZ = 0;
                                break;
                            case 'O':
                            case 'E':
                            case 'W':
                                if (ch == 'W')
                                {
                                    ZoneEast = true;
                                }
                                else
                                {
                                    ZoneEast = false;
                                }
                                // An east letter first completes a north part that never saw a
                                // decimal mark: "N 51 41 E ..." gives 51 + 41 / 60, about
                                // 51.68333. The Nval == 0 test keeps a north value that was
                                // already completed.
                                if (Nval == 0)
                                {
                                    Nval = VN + VE / 60.0 + VZ / 3600.0;
                                }
                                numstate = STATE2.STATE2_DEG;
                                coordstate = STATE3.STATE3_EAST;
                                VN = 0;
                                VE = 0;
                                VZ = 0;
                                break;
                            default:
                                // A number can only start in idle state. A '-' before it makes
                                // the part being read negative, like S, Z or W, so the negative
                                // values that ExportCsv and ExportTxt write read back.
                                if (ch == '-')
                                {
                                    if (coordstate == STATE3.STATE3_NORTH)
                                    {
                                        ZoneNorth = true;
                                    }
                                    else
                                    {
                                        ZoneEast = true;
                                    }
                                }
                                if (IsNumeric(ch))
                                {
                                    // Start of coordinate string
                                    state = STATE1.STATE1_NUMERIC;
                                    substr = "";
                                    substr += ch;
                                }
                                break;
                        }
                        break;
                    case STATE1.STATE1_NUMERIC:
                        if (IsNumeric(ch))
                        {
                            substr += ch;
                        }
                        else
                        {
                            // end of numeric string
                            yes = false;
                            switch (numstate)
                            {
                                case STATE2.STATE2_DEG:
                                    VN = ToDouble(substr);
                                    state = STATE1.STATE1_IDLE;
                                    numstate = STATE2.STATE2_MIN;
                                    // Degrees with a decimal mark are complete; without one the
                                    // next number is read as minutes.
                                    if ((substr.IndexOf('.') != -1) || (substr.IndexOf(',') != -1))
                                    {
                                        yes = true;
                                    }
                                    break;
                                case STATE2.STATE2_MIN:
                                    VE = ToDouble(substr);
                                    state = STATE1.STATE1_IDLE;
                                    numstate = STATE2.STATE2_SEC;
                                    if ((substr.IndexOf('.') != -1) || (substr.IndexOf(',') != -1))
                                    {
                                        yes = true;
                                    }
                                    break;
                                // A third number always completes the part, with or without a
                                // decimal mark.
                                case STATE2.STATE2_SEC:
                                    VZ = ToDouble(substr);
                                    yes = true;
                                    break;
                            }

                            if (yes)
                            {
                                switch (coordstate)
                                {
                                    // After the north part the scanner expects east numbers even
                                    // without an 'E', so "51.5 4.5" parses as well.
                                    case STATE3.STATE3_NORTH:
                                        Nval = VN + VE / 60.0 + VZ / 3600.0;
                                        state = STATE1.STATE1_IDLE;
                                        numstate = STATE2.STATE2_DEG;
                                        coordstate = STATE3.STATE3_EAST;
                                        VN = 0;
                                        VE = 0;
                                        VZ = 0;
                                        break;
                                    case STATE3.STATE3_EAST:
                                        Eval = VN + VE / 60.0 + VZ / 3600.0;
                                        state = STATE1.STATE1_IDLE;
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            // Text that ends inside a number never reaches the non-numeric branch, so the pending
            // token is stored here in the slot it was meant for.
            switch (state)
            {
                case STATE1.STATE1_NUMERIC:
                    switch (numstate)
                    {
                        case STATE2.STATE2_DEG:
                            VN = ToDouble(substr);
                            break;
                        case STATE2.STATE2_MIN:
                            VE = ToDouble(substr);
                            break;
                        case STATE2.STATE2_SEC:
                            VZ = ToDouble(substr);
                            break;
                    }
                    break;
            }

            // A part still open at the end is completed here only if it was not completed earlier.
            // ImportCsv passes "51.688170 4.492050": the first number has a decimal mark and sets
            // Nval at once, and the second, still open, becomes Eval = 4.49205.
            switch (coordstate)
            {
                case STATE3.STATE3_NORTH:
                    if (Nval == 0)
                    {
                        Nval = VN + VE / 60.0 + VZ / 3600.0;
                    }
                    break;
                case STATE3.STATE3_EAST:
                    if (Eval == 0)
                    {
                        Eval = VN + VE / 60.0 + VZ / 3600.0;
                    }
                    break;
            }

            // Signs are applied last, after both values are complete, so the flag set anywhere in
            // a part negates that whole value.
            if (ZoneNorth)
            {
                Nval = -Nval;
            }
            if (ZoneEast)
            {
                Eval = -Eval;
            }
        }

        /// <summary>
        /// Builds &lt;name&gt;value&lt;/name&gt; in xmlDocument without attaching it; callers
        /// append it and may set attributes on it first.
        /// </summary>
        private static XmlElement CreateXmlElement(XmlDocument xmlDocument, string name, string value)
        {
            XmlElement newXmlElement = xmlDocument.CreateElement(name);
            XmlText newXmlText = xmlDocument.CreateTextNode(value);
            newXmlElement.AppendChild(newXmlText);
            return newXmlElement;
        }

        /// <summary>
        /// Maps GPX &lt;type&gt; text of the form group|kind to WpType by exact, case-sensitive
        /// match. Two spellings lead to the mystery type. Any other text falls back to
        /// WPTYPE_FINAL, so an unknown cache kind lands in the rest list under /SPLIT and in the
        /// second list under /SPLITW.
        /// </summary>
        private static WpType GetWaypointTypeFromGpxString(string type)
        {

            switch (type)
            {
                case "Waypoint|Final Location":
                    return (WpType.WPTYPE_FINAL);
                case "Waypoint|Parking Area":
                    return (WpType.WPTYPE_PARKING);
                case "Waypoint|Stages of a Multicache":
                    return (WpType.WPTYPE_WP);
                case "Waypoint|Reference Point":
                    return (WpType.WPTYPE_REF);
                case "Waypoint|Question to Answer":
                    return (WpType.WPTYPE_QUESTION);
                case "Waypoint|Trailhead":
                    return (WpType.WPTYPE_TRAILHEAD);
                case "Geocache|Traditional Cache":
                    return (WpType.WPTYPE_GEOCACHE_TRAD);
                case "Geocache|Multi-cache":
                    return (WpType.WPTYPE_GEOCACHE_MULTI);
                case "Geocache|Unknown Cache":
                    return (WpType.WPTYPE_GEOCACHE_MYSTERY);
                case "Geocache|Mystery/Puzzle Cache":
                    return (WpType.WPTYPE_GEOCACHE_MYSTERY);
                case "Geocache|Virtual Cache":
                    return (WpType.WPTYPE_GEOCACHE_VIRTUAL);
                case "Geocache|Earthcache":
                    return (WpType.WPTYPE_GEOCACHE_EARTH);
                case "Geocache|Webcam Cache":
                    return (WpType.WPTYPE_GEOCACHE_WEBCAM);
                case "Geocache|Letterbox Hybrid":
                    return (WpType.WPTYPE_GEOCACHE_LETTER);
                case "Geocache|Event Cache":
                    return (WpType.WPTYPE_GEOCACHE_EVENT);
                case "Geocache|Mega-Event Cache":
                    return (WpType.WPTYPE_GEOCACHE_MEVENT);
                case "Geocache|Cache In Trash Out Event":
                    return (WpType.WPTYPE_GEOCACHE_TEVENT);
                case "Geocache|Wherigo Cache":
                    return (WpType.WPTYPE_GEOCACHE_WHERIGO);
                case "Geocache|Locationless (Reverse) Cache":
                    return (WpType.WPTYPE_GEOCACHE_LOCLES);
                case "Geocache|Project APE Cache":
                    return (WpType.WPTYPE_GEOCACHE_APE);
                case "Geocache|GPS Adventures Exhibits":
                    return (WpType.WPTYPE_GEOCACHE_MAZE);
                default:
                    return (WpType.WPTYPE_FINAL);
            }
        }

        /// <summary>
        /// Same mapping for LOC &lt;type&gt; text, which has no group prefix and more aliases per
        /// kind. "Geocache" and "Geocache Found" count as traditional; the found state itself comes
        /// from GetInfoFromXml. Each type text ExportLoc writes maps back to the type it came from.
        /// </summary>
        private static WpType GetWaypointTypeFromLocString(string type)
        {
            switch (type)
            {
                case "Final Location":
                    return (WpType.WPTYPE_FINAL);
                case "Parking Area":
                    return (WpType.WPTYPE_PARKING);
                case "Stages of a Multicache":
                    return (WpType.WPTYPE_WP);
                case "Reference Point":
                    return (WpType.WPTYPE_REF);
                case "Question to Answer":
                    return (WpType.WPTYPE_QUESTION);
                case "Trailhead":
                    return (WpType.WPTYPE_TRAILHEAD);
                case "Traditional Cache":
                    return (WpType.WPTYPE_GEOCACHE_TRAD);
                case "Multi-cache":
                    return (WpType.WPTYPE_GEOCACHE_MULTI);
                case "Multi Cache":
                    return (WpType.WPTYPE_GEOCACHE_MULTI);
                case "Unknown Cache":
                    return (WpType.WPTYPE_GEOCACHE_MYSTERY);
                case "Unknown":
                    return (WpType.WPTYPE_GEOCACHE_MYSTERY);
                case "Mystery Cache":
                    return (WpType.WPTYPE_GEOCACHE_MYSTERY);
                case "Virtual Cache":
                    return (WpType.WPTYPE_GEOCACHE_VIRTUAL);
                case "Virtual Hybrid":
                    return (WpType.WPTYPE_GEOCACHE_VIRTUAL);
                case "Earthcache":
                    return (WpType.WPTYPE_GEOCACHE_EARTH);
                case "Webcam Cache":
                    return (WpType.WPTYPE_GEOCACHE_WEBCAM);
                case "Letterbox Hybrid":
                    return (WpType.WPTYPE_GEOCACHE_LETTER);
                case "Event Cache":
                    return (WpType.WPTYPE_GEOCACHE_EVENT);
                case "Mega-Event Cache":
                    return (WpType.WPTYPE_GEOCACHE_MEVENT);
                case "Cache In Trash Out Event":
                    return (WpType.WPTYPE_GEOCACHE_TEVENT);
                case "CITO Event":
                    return (WpType.WPTYPE_GEOCACHE_TEVENT);
                case "Wherigo Cache":
                    return (WpType.WPTYPE_GEOCACHE_WHERIGO);
                case "Locationless (Reverse) Cache":
                    return (WpType.WPTYPE_GEOCACHE_LOCLES);
                case "Project APE Cache":
                    return (WpType.WPTYPE_GEOCACHE_APE);
                case "GPS Adventures Exhibits":
                    return (WpType.WPTYPE_GEOCACHE_MAZE);
                case "Geocache":
                    return (WpType.WPTYPE_GEOCACHE_TRAD);
                case "Geocache Found":
                    return (WpType.WPTYPE_GEOCACHE_TRAD);
                default:
                    return (WpType.WPTYPE_FINAL);
            }
        }

        /// <summary>
        /// Returns the type of the first direct &lt;type&gt; child and treats a waypoint without
        /// one as a final location; nested elements named type are not looked at.
        /// </summary>
        private static WpType GetWaypointTypeFromGpx(XmlNode Xml)
        {
            foreach (XmlNode node in Xml.ChildNodes)
            {
                if (node.Name == "type")
                {
                    return (GetWaypointTypeFromGpxString(node.InnerText));
                }
            }
            return (WpType.WPTYPE_FINAL);
        }

        /// <summary>
        /// LOC counterpart of GetWaypointTypeFromGpx, with the same first-match and final-location
        /// rules.
        /// </summary>
        private static WpType GetWaypointTypeFromLoc(XmlNode Xml)
        {
            foreach (XmlNode node in Xml.ChildNodes)
            {
                if (node.Name == "type")
                {
                    return (GetWaypointTypeFromLocString(node.InnerText));
                }
            }
            return (WpType.WPTYPE_FINAL);
        }

        /// <summary>
        /// Scratch value for the mode branches of AddWaypoint; each branch sets it before reading
        /// it.
        /// </summary>
        private static WpType WaypointType;

        /// <summary>
        /// Collects the export fields of a waypoint into the ref arguments. All of them are reset
        /// first, so values from the previous waypoint never leak through. Only GPX and LOC carry
        /// XML; for OV2, CSV and TXT every field stays empty and only the found-list check below
        /// applies. The second ref slot receives &lt;cmt&gt;.
        /// </summary>
        private static void GetInfoFromXml(Waypoint Wpt, ref string Desc, ref string Cmt, ref WpType Type, ref string Sym, ref string UrlName, ref string Url, ref bool Found, ref bool Disabled, ref string Size)
        {
            int i;
            string text;
            Waypoint gpx;

            Desc = "";
            Cmt = "";
            Url = "";
            UrlName = "";
            Type = WpType.WPTYPE_FINAL;
            Sym = "";
            Found = false;
            Disabled = false;
            Size = "";

            switch (Wpt.Type)
            {
                case InputType.GPX:
                    // Each matching child overwrites its field, so when an element repeats the
                    // last one wins.
                    for (i = 0; i < Wpt.Xml.ChildNodes.Count; i++)
                    {
                        if (Wpt.Xml.ChildNodes[i].Name == "desc")
                        {
                            Desc = Wpt.Xml.ChildNodes[i].InnerText;
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "cmt")
                        {
                            Cmt = Wpt.Xml.ChildNodes[i].InnerText;
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "url")
                        {
                            Url = Wpt.Xml.ChildNodes[i].InnerText;
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "urlname")
                        {
                            UrlName = Wpt.Xml.ChildNodes[i].InnerText;
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "type")
                        {
                            Type = GetWaypointTypeFromGpxString(Wpt.Xml.ChildNodes[i].InnerText);
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "sym")
                        {
                            Sym = Wpt.Xml.ChildNodes[i].InnerText;
                            // Exact, case-sensitive compare; any other symbol leaves Found false
                            // unless the found list names the waypoint.
                            if (Sym.CompareTo("Geocache Found") == 0)
                            {
                                Found = true;
                            }
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "groundspeak:cache")
                        {
                            // Availability is read when either X or S is in the name mode; the
                            // container size only with S.
                            if ((TagDisabled) || (TagSize))
                            {
                                if (Wpt.Xml.ChildNodes[i].SelectSingleNode("./@available") != null)
                                {
                                    string avail = Wpt.Xml.ChildNodes[i].SelectSingleNode("./@available").Value;
                                    // Only the exact text "False" marks the cache disabled; a
                                    // missing attribute leaves it enabled.
                                    if (avail.CompareTo("False") == 0)
                                    {
                                        Disabled = true;
                                    }
                                }

                                if (TagSize)
                                {
                                    // The first container element in document order beneath the
                                    // cache element supplies the size.
                                    foreach (XmlNode node2 in Wpt.Xml.ChildNodes[i].SelectNodes(".//*"))
                                    {
                                        if (node2.Name == "groundspeak:container")
                                        {
                                            Size = node2.InnerText;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case InputType.LOC:
                    // For LOC the <name> text is both description and default link caption. A
                    // <link> whose text attribute is not "Cache Details" replaces the caption, but
                    // a <name> appearing after the link sets it back.
                    for (i = 0; i < Wpt.Xml.ChildNodes.Count; i++)
                    {
                        if (Wpt.Xml.ChildNodes[i].Name == "name")
                        {
                            Desc = Wpt.Xml.ChildNodes[i].InnerText;
                            UrlName = Desc;
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "link")
                        {
                            Url = Wpt.Xml.ChildNodes[i].InnerText;

                            text = Wpt.Xml.ChildNodes[i].SelectSingleNode("./@text").Value;
                            if (text != "Cache Details")
                            {
                                UrlName = text;
                            }
                        }

                        if (Wpt.Xml.ChildNodes[i].Name == "type")
                        {
                            text = Wpt.Xml.ChildNodes[i].InnerText;
                            Type = GetWaypointTypeFromLocString(text);
                            // In LOC files the found state is carried by the type text itself.
                            if (text == "Geocache Found")
                            {
                                Found = true;
                            }
                        }
                    }
                    break;

                case InputType.OV2:
                    break;

                case InputType.CSV:
                    break;

                case InputType.TXT:
                    break;
            }



            // Scan list of found caches from myfounds.gpx
            foreach (DictionaryEntry x3 in LijstjeFound)
            {
                // Linear scan by exact name over every found entry, run for each waypoint of every
                // export, so the cost grows with both list sizes.
                gpx = (Waypoint)x3.Value;

                if (gpx.Name == Wpt.Name)
                {
                    // Wp found, mark it as found
                    Found = true;
                    break;
                }
            }
        }

        // Encode string into utf-8
        private static string UtfEncode(string str)
        {
            // With /FIXUTF, text containing characters typical of UTF-8 bytes read as ANSI, for
            // example "Ã©" for "é", is turned back into ANSI bytes and decoded as UTF-8. Text
            // without those lead characters is left alone. HTML entities are decoded in every
            // case, so "&amp;" becomes "&".
            if (FixUtf8)
            {
                if (str.Contains("Â") || str.Contains("Ã") || str.Contains("Å") || str.Contains("Æ") || str.Contains("Ë") || str.Contains("â"))
                {
                    Encoding defaultAnsi = Encoding.GetEncoding(1252);
                    Encoding utf8 = Encoding.UTF8;
                    str = utf8.GetString(defaultAnsi.GetBytes(str));
                }
            }
            str = HttpUtility.HtmlDecode(str);
            return (str);
        }

        // Add waypoint list
        /// <summary>
        /// What each list holds depends on the work mode. /SPLITW, /NS, /EW and /HV use Trad and
        /// Multi as first and second output whatever the cache type.
        /// </summary>
        private static ListDictionary LijstjeTrad;
        private static ListDictionary LijstjeMulti;
        private static ListDictionary LijstjeMystery;
        private static ListDictionary LijstjeEarth;
        private static ListDictionary LijstjeWherigo;
        private static ListDictionary LijstjeLetter;
        private static ListDictionary LijstjeEvent;
        private static ListDictionary LijstjeWebcam;
        private static ListDictionary LijstjeVirtual;
        private static ListDictionary LijstjeRest;
        /// <summary>
        /// Names from myfounds.gpx and mycaches.gpx; never exported, only searched by
        /// GetInfoFromXml.
        /// </summary>
        private static ListDictionary LijstjeFound;

        /// <summary>
        /// Inserts Wpt under Name and settles a clash by the duplicate mode. ListDictionary.Add
        /// throws ArgumentException when the key already exists, and that exception serves as the
        /// duplicate test. Under replace the old entry is removed and the new one added, which
        /// places it at the end of the list's enumeration order; in the other modes the first entry
        /// stays. Keys compare exactly, so "GC1" and "gc1" are separate entries.
        /// </summary>
        private static bool AddWaypointLijstje(ListDictionary Lijstje, string Name, Waypoint Wpt)
        {
            bool Replace = false;
            bool result = false;

            try
            {
                Lijstje.Add(Name, Wpt);
                result = true;
            }
            catch (System.ArgumentException)
            {
                result = false;
                switch (MyWpAddMode)
                {
                    case WpAddMode.WPADD_REPLACE:
                        Lijstje.Remove(Name);
                        Lijstje.Add(Name, Wpt);
                        Replace = true;
                        break;
                    case WpAddMode.WPADD_KEEPORG:
                        break;
                    case WpAddMode.WPADD_ALLOWDUPS:
                        break;
                }
            }

            // Counted even when the waypoint was dropped as a duplicate, so Count minus New minus
            // Replaced gives the duplicates ignored in a file.
            Count++;
            if (Replace)
            {
                Replaced++;
            }
            else if (result)
            {
                New++;
            }

            return true;
        }

        // Add a single waypoint to list
        private static bool AddWaypoint(string Name, double NorthVal, double EastVal, string Comment, XmlNode Xml, InputType Type)
        {
            // Builds the Waypoint and stores it in one list chosen by the work mode. The
            // type-based modes read the type from the XML; OV2, CSV and TXT records carry no type
            // and count as traditional caches.
            Waypoint Wpt;
            bool result = true;

            Wpt.Type = Type;
            Wpt.Name = Name;
            Wpt.NorthVal = NorthVal;
            Wpt.EastVal = EastVal;
            Wpt.Comment = Comment;
            Wpt.Xml = Xml;

            switch (MyWorkMode)
            {
                // A mode value outside the enum behaves like SINGLE.
                default:
                case WorkMode.SINGLE:
                    result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                    break;

                case WorkMode.TYPES:
                    switch (Type)
                    {
                        default:
                        case InputType.GPX:
                            WaypointType = GetWaypointTypeFromGpx(Xml);
                            break;
                        case InputType.LOC:
                            WaypointType = GetWaypointTypeFromLoc(Xml);
                            break;
                        case InputType.OV2:
                        case InputType.CSV:
                        case InputType.TXT:
                            WaypointType = WpType.WPTYPE_GEOCACHE_TRAD;
                            break;
                    }
                    // Only four cache kinds have lists in this mode; every other type, the
                    // waypoint kinds and the final-location default included, goes to LijstjeRest.
                    switch (WaypointType)
                    {
                        default:
                            result = AddWaypointLijstje(LijstjeRest, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_TRAD:
                            result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_MULTI:
                            result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_MYSTERY:
                            result = AddWaypointLijstje(LijstjeMystery, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_EARTH:
                            result = AddWaypointLijstje(LijstjeEarth, Name, Wpt);
                            break;
                    }
                    break;

                case WorkMode.TYPES2:
                    switch (Type)
                    {
                        default:
                        case InputType.GPX:
                            WaypointType = GetWaypointTypeFromGpx(Xml);
                            break;
                        case InputType.LOC:
                            WaypointType = GetWaypointTypeFromLoc(Xml);
                            break;
                        case InputType.OV2:
                        case InputType.CSV:
                        case InputType.TXT:
                            WaypointType = WpType.WPTYPE_GEOCACHE_TRAD;
                            break;
                    }
                    // Event, mega-event and trash-out events share LijstjeEvent; locationless,
                    // APE, exhibit and all waypoint kinds go to LijstjeRest.
                    switch (WaypointType)
                    {
                        default:
                            result = AddWaypointLijstje(LijstjeRest, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_TRAD:
                            result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_MULTI:
                            result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_MYSTERY:
                            result = AddWaypointLijstje(LijstjeMystery, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_EARTH:
                            result = AddWaypointLijstje(LijstjeEarth, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_WHERIGO:
                            result = AddWaypointLijstje(LijstjeWherigo, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_LETTER:
                            result = AddWaypointLijstje(LijstjeLetter, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_EVENT:
                            result = AddWaypointLijstje(LijstjeEvent, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_MEVENT:
                            result = AddWaypointLijstje(LijstjeEvent, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_TEVENT:
                            result = AddWaypointLijstje(LijstjeEvent, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_WEBCAM:
                            result = AddWaypointLijstje(LijstjeWebcam, Name, Wpt);
                            break;
                        case WpType.WPTYPE_GEOCACHE_VIRTUAL:
                            result = AddWaypointLijstje(LijstjeVirtual, Name, Wpt);
                            break;
                    }
                    break;

                case WorkMode.TYPESW:
                    switch (Type)
                    {
                        default:
                        case InputType.GPX:
                            WaypointType = GetWaypointTypeFromGpx(Xml);
                            break;
                        case InputType.LOC:
                            WaypointType = GetWaypointTypeFromLoc(Xml);
                            break;
                        case InputType.OV2:
                        case InputType.CSV:
                        case InputType.TXT:
                            WaypointType = WpType.WPTYPE_GEOCACHE_TRAD;
                            break;
                    }
                    // The six non-cache kinds, WPTYPE_FINAL included, go to the second list; every
                    // cache kind goes to the first.
                    switch (WaypointType)
                    {
                        case WpType.WPTYPE_FINAL:
                        case WpType.WPTYPE_PARKING:
                        case WpType.WPTYPE_WP:
                        case WpType.WPTYPE_REF:
                        case WpType.WPTYPE_QUESTION:
                        case WpType.WPTYPE_TRAILHEAD:
                            result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                            break;
                        default:
                            result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                            break;
                    }
                    break;

                case WorkMode.PARKING:
                    switch (Type)
                    {
                        default:
                        case InputType.GPX:
                            WaypointType = GetWaypointTypeFromGpx(Xml);
                            break;
                        case InputType.LOC:
                            WaypointType = GetWaypointTypeFromLoc(Xml);
                            break;
                        case InputType.OV2:
                        case InputType.CSV:
                        case InputType.TXT:
                            WaypointType = WpType.WPTYPE_GEOCACHE_TRAD;
                            break;
                    }
                    // Anything that is not a parking area is neither stored nor counted; since
                    // OV2, CSV and TXT records count as traditional, none of them pass.
                    if (WaypointType == WpType.WPTYPE_PARKING)
                    {
                        result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                    }
                    break;

                case WorkMode.NZ_COORD:
                    // Strictly greater goes first: with SplitCoord 52, latitude 52.0 lands in the
                    // second list. SplitCoord stays 0 unless Main read a number, which splits
                    // northern from southern latitudes.
                    if (NorthVal > SplitCoord)
                    {
                        result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                    }
                    else
                    {
                        result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                    }
                    break;

                case WorkMode.EW_COORD:
                    // Same rule on longitude; the default 0 puts eastern longitudes in the first
                    // list.
                    if (EastVal > SplitCoord)
                    {
                        result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                    }
                    else
                    {
                        result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                    }
                    break;

                case WorkMode.HARINGVLIET:
                    ChooseNorth = false;
                    // West of E1 and east of E3 the border is flat at N1 and N3; in between it
                    // runs straight from point to point. A point at E 4.2, N 51.8 falls in the
                    // first segment, where the line lies at 51.86873 + 0.20933 * -0.36013, about
                    // 51.79334, so the point is north of it. A point exactly on the line is not
                    // north.
                    if (EastVal < E1)
                    {
                        if (NorthVal > N1)
                        {
                            ChooseNorth = true;
                        }
                    }
                    else if (EastVal < E2)
                    {
                        if (NorthVal > (N1 + (EastVal-E1) * f1))
                        {
                            ChooseNorth = true;
                        }
                    }
                    else if (EastVal < E3)
                    {
                        if (NorthVal > (N2 + (EastVal - E2) * f2))
                        {
                            ChooseNorth = true;
                        }
                    }
                    else
                    {
                        if (NorthVal > N3)
                        {
                            ChooseNorth = true;
                        }
                    }

                    // North of the border goes to the first output, everything else to the second.
                    if (ChooseNorth)
                    {
                        result = AddWaypointLijstje(LijstjeTrad, Name, Wpt);
                    }
                    else
                    {
                        result = AddWaypointLijstje(LijstjeMulti, Name, Wpt);
                    }
                    break;
            }

            return (result);
        }

        // Calculate OV2 name based on mode
        private static string CalcOv2Naam( string mode, string Name, string Desc, string UrlName, bool Disabled, string Size )
        {
            // Builds a caption by walking the mode letters in order: N the name, D the
            // description, U the link caption, X a '~' for a disabled cache, S the size in
            // brackets; T and any other letter add nothing. Mode "NSX" with name GC123, size Small
            // and a disabled cache gives "GC123 [Small] ~". The space goes before every letter
            // after the first position, even when earlier letters produced nothing, so "XN" for an
            // enabled cache gives " GC123".
            int index;
            string tn = "";

            for (index = 0; index < mode.Length; index++)
            {
                char ch = mode[index];

                switch (ch)
                {
                    case 'N':   // name
                        if (index > 0)
                        {
                            tn += " ";
                        }
                        tn += Name;
                        break;
                    case 'D':   // description
                        if (index > 0)
                        {
                            tn += " ";
                        }
                        tn += Desc;
                        break;
                    case 'U':
                        if (index > 0)
                        {
                            tn += " ";
                        }
                        tn += UrlName;
                        break;
                    case 'X':
                        if (Disabled)
                        {
                            if (index > 0)
                            {
                                tn += " ";
                            }
                            tn += "~";
                        }
                        break;
                    case 'S':
                        if (Size.Length > 0)
                        {
                            if (index > 0)
                            {
                                tn += " ";
                            }
                            tn += "[";
                            tn += Size;
                            tn += "]";
                        }
                        break;
                    case 'T':
                    default:
                        break;
                }
            }

            // An empty mode, or one whose letters produced nothing, falls back to the bare name.
            if (tn.Length == 0)
            {
                tn = Name;
            }

            return (tn);
        }

        // Import data from GPX-files
        private static bool ImportGpx(string Filename)
        {
            // Reads every direct child of the root whose name starts with wpt, taking its lat and
            // lon attributes and the first descendant <name>, and keeps the whole node so exports
            // can copy it or read from it. Returns false with ErrorStr set on a missing file, a
            // load error or any failure while walking the waypoints.
            if (!File.Exists(Filename))
            {
                ErrorStr = string.Format("File not found");
                return (false);
            }

            string Name;
            double NorthVal;
            double EastVal;

            // load the xml file from disk
            XmlDocument xml = new XmlDocument();
            // Without a resolver, Load does not fetch external DTDs or entities the file refers
            // to.
            xml.XmlResolver = null;

            try
            {
                xml.Load( Filename );
            }
            catch (Exception ex)
            {
                ErrorStr = string.Format("Error loading file ({0})", ex.Message);
                return (false);
            }
            try
            {
                // select the main node and traverse through all the child nodes
                XmlNode main = xml.SelectNodes("//*")[0];
                foreach (XmlNode node in main.ChildNodes)
                {
                    if (node.Name.StartsWith("wpt"))
                    {
                        Name = "";
                        // A missing lat or lon attribute throws here and ends the whole file at
                        // the outer catch; waypoints added before it stay in their lists.
                        NorthVal = ToDouble( node.SelectSingleNode("./@lat").Value );
                        EastVal = ToDouble( node.SelectSingleNode("./@lon").Value );

                        // Searches all descendants in document order and stops at the first
                        // <name>; a waypoint without one is added with an empty name.
                        foreach (XmlNode node2 in node.SelectNodes(".//*"))
                        {
                            if (node2.Name == "name")
                            {
                                Name = node2.InnerText;
                                break;
                            }
                        }

                        // The node still belongs to the loaded document; exports later import a
                        // copy of it into their own document.
                        if (!AddWaypoint(Name, NorthVal, EastVal, "", node, InputType.GPX))
                        {
                            ErrorStr = string.Format("Error adding waypoint");
                            return (false);
                        }
                   }
                }
            }
            catch
            {
                ErrorStr = string.Format("Error processing waypoints");
                return (false);
            }

            return (true);
        }

        // Import new GPX file 'found geocaches'
        private static bool ImportGpxFounds(string Filename)
        {
            // Loads a GPX file only for its waypoint names and adds them to LijstjeFound with zero
            // coordinates and no XML. Each Add boxes a copy of Info, so reusing one struct for
            // every name leaves earlier entries unchanged.
            string Name;
            Waypoint Info;

            // Create 'fake' waypoint
            Info.Type = InputType.GPX;
            Info.NorthVal = 0;
            Info.EastVal = 0;
            Info.Comment = "";
            Info.Xml = null;

            if (!File.Exists( Filename ))
            {
                ErrorStr = string.Format("File {0} not found", Filename);
                return (false);
            }

            // load the xml file from disk
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;

            try
            {
                xml.Load( Filename );
            }
            catch (Exception ex)
            {
                ErrorStr = string.Format("Error loading file ({0})", ex.Message);
                return (false);
            }
            try
            {
                // select the main node and traverse through all the child nodes
                XmlNode main = xml.SelectNodes("//*")[0];
                foreach (XmlNode node in main.ChildNodes)
                {
                    if (node.Name.StartsWith("wpt"))
                    {
                        Name = "";

                        foreach (XmlNode node2 in node.SelectNodes(".//*"))
                        {
                            if (node2.Name == "name")
                            {
                                Name = node2.InnerText;
                                break;
                            }
                        }

                        Info.Name = Name;
                        // Duplicate names follow the same /D rule as normal imports; options are
                        // already parsed when Main calls this.
                        if (!AddWaypointLijstje(LijstjeFound, Name, Info))
                        {
                            ErrorStr = string.Format("Error adding waypoint");
                            return (false);
                        }
                    }
                }
            }
            catch
            {
                ErrorStr = string.Format("Error processing waypoints");
                return (false);
            }

            return (true);
        }

        // Import data from LOC-files
        private static bool ImportLoc(string Filename)
        {
            // Reads direct children of the root whose names start with waypoint: the id attribute
            // of <name> becomes the key and <coord> supplies lat and lon. Later elements of the
            // same name override earlier ones, and a waypoint without <coord> is added at 0, 0.
            if (!File.Exists(Filename))
            {
                ErrorStr = string.Format("File not found");
                return (false);
            }

            string Name;
            double NorthVal;
            double EastVal;

            // load the xml file from disk
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;

            try
            {
                xml.Load( Filename );
            }
            catch (Exception ex)
            {
                ErrorStr = string.Format("Error loading file ({0})", ex.Message);
                return (false);
            }
            try
            {
                // select the main node and traverse through all the child nodes
                XmlNode main = xml.SelectNodes("//*")[0];
                foreach (XmlNode node in main.ChildNodes)
                {
                    if (node.Name.StartsWith("waypoint"))
                    {
                        Name = "";
                        NorthVal = 0;
                        EastVal = 0;

                        foreach (XmlNode node2 in node.SelectNodes(".//*"))
                        {
                            if (node2.Name == "name")
                            {
                                // A <name> without an id attribute throws, ending the file as a
                                // processing error.
                                Name = node2.SelectSingleNode("./@id").Value;
                            }
                            if (node2.Name == "coord")
                            {
                                NorthVal = ToDouble( node2.SelectSingleNode("./@lat").Value );
                                EastVal = ToDouble( node2.SelectSingleNode("./@lon").Value );
                            }
                        }

                        if (!AddWaypoint(Name, NorthVal, EastVal, "", node, InputType.LOC))
                        {
                            ErrorStr = string.Format("Error adding waypoint");
                            return (false);
                        }
                   }
                }
            }
            catch
            {
                ErrorStr = string.Format("Error processing waypoints");
                return (false);
            }

            return (true);
        }

        // Import data from Tomtom ov2-files
        private static bool ImportOv2(string Filename)
        {
            // Reads the binary point file record by record: one type byte, then a body that
            // depends on it. Type 0 and 2 records carry their total length, which includes the
            // type byte and the 4-byte length; type 1 has a fixed 20-byte body and type 3 none.
            // Any other type byte stops the import as an invalid file, and the waypoints already
            // added stay.
            if (!File.Exists(Filename))
            {
                ErrorStr = string.Format("File not found");
                return (false);
            }

            FileStream strm1 = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            BinaryReader rdr = new BinaryReader(strm1);
            // Reused buffer: slot 0 holds the record type, and a point record replaces the array
            // with its name bytes.
            byte[] strname = new byte[1024];
            long countrec;
            long lon, lat;
            double NorthVal, EastVal;
            string outstr;

            // A record cut short makes a read throw; the file is then closed and reported like
            // an unreadable GPX or LOC file.
            try
            {
                while (strm1.Position < strm1.Length)
                {
                    // Read record-ID
                    strname[0] = rdr.ReadByte();
                    switch (strname[0])
                    {
                        case 0: // POI Type
                            countrec = rdr.ReadInt32();
                            // Skips the rest of the record: countrec minus the 5 bytes already
                            // read.
                            rdr.ReadBytes((int)(countrec - (1 + 4)));
                            break;
                        case 1: // Ignore facility
                            // The length field plus four 32-bit bounds; none of these values are
                            // used.
                            rdr.ReadBytes(5 * 4);
                            break;
                        case 2: // POI Point
                            countrec = rdr.ReadInt32();
                            // Point records store longitude first, then latitude, both in 1/100000
                            // degree: 449205 and 5168817 give 4.49205 and 51.68817.
                            lon = rdr.ReadInt32();
                            lat = rdr.ReadInt32();
                            NorthVal = lat / 100000.0;
                            EastVal = lon / 100000.0;
                            // The name is what remains after 13 header bytes: a record of length
                            // 17 holds a 4-byte name, such as GC1 with its terminating zero.
                            strname = rdr.ReadBytes((int)(countrec - (1 + 4 + 4 + 4)));
                            // Convert ansi to string
                            Encoding winEncoding = Encoding.GetEncoding(1252);
                            Char[] winchars = new Char[winEncoding.GetCharCount(strname, 0, strname.Length)];
                            winEncoding.GetChars(strname, 0, strname.Length, winchars, 0);
                            outstr = new string(winchars);
                            // Trailing zero bytes decode to '\0' and are cut off; zeros inside the
                            // name stay.
                            outstr = outstr.TrimEnd( '\0' );
                            if (!AddWaypoint(outstr, NorthVal, EastVal, "", null, InputType.OV2))
                            {
                                rdr.Close();
                                strm1.Close();
                                ErrorStr = string.Format("Error adding waypoint");
                                return (false);
                            }
                            break;
                        case 3: // File end
                            // An end record has no body; reading carries on with the next byte if
                            // the file is longer.
                            break;
                        default:
                            rdr.Close();
                            strm1.Close();
                            ErrorStr = string.Format("Invalid file");
                            return (false);
                    }
                }
            }
            catch (Exception ex)
            {
                rdr.Close();
                strm1.Close();
                ErrorStr = string.Format("Error loading file ({0})", ex.Message);
                return (false);
            }

            rdr.Close();
            strm1.Close();
            return (true);
        }

        // Import data from CSV-files
        private static bool ImportCsv(string Filename)
        {
            // Reads a code page 1252 text file and adds one waypoint per line. A line with too few
            // fields gets an empty name, and a line without readable numbers is added at 0, 0.
            string wpt, Name, Comment;
            double NorthVal, EastVal;

            FileStream strm1 = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            StreamReader file = new StreamReader(strm1, System.Text.Encoding.GetEncoding( 1252 ));

            while (file.Peek() >= 0)
            {
                wpt = file.ReadLine ();
                Name = "";
                Comment = "";
                NorthVal = 0.0;
                EastVal = 0.0;

                int num;
                // A fresh array for each line, so every slot that line did not fill is null.
                string[] array = new string[100];

                // Expected layout is longitude, latitude, "name", "comment", as ExportCsv writes
                // it. The name and the comment lose their surrounding quotes below.
                num = SplitCsv(wpt, ref array, ',');
                if (num > 2)
                {
                    Name = array[2];
                }

                if (num > 3)
                {
                    Comment = array[3];
                }

                int len = Name.Length;
                if ((len >= 2) && (Name[0] == '"') && (Name[len-1] == '"'))
                {
                    Name = Name.Substring(1, len-2);
                }

                // A line ending in ',' leaves the comment null.
                len = (Comment == null) ? 0 : Comment.Length;
                if ((len >= 2) && (Comment[0] == '"') && (Comment[len-1] == '"'))
                {
                    Comment = Comment.Substring(1, len-2);
                }

                // Latitude is passed first so ParseCoords meets the north part before the east
                // part.
                ParseCoords(array[1] + " " + array[0], ref NorthVal, ref EastVal);

                if (!AddWaypoint(Name, NorthVal, EastVal, Comment, null, InputType.CSV))
                {
                    file.Close();
                    strm1.Close();
                    ErrorStr = string.Format("Error adding waypoint");
                    return (false);
                }
            }

            file.Close();
            strm1.Close();

            return (true);
        }

        /// <summary>
        /// Reads a code page 1252 text file and adds one waypoint per line, with the coordinate
        /// part handed to ParseCoords. A line without ';' gives a nameless waypoint, and
        /// coordinates ParseCoords cannot read give 0, 0.
        /// </summary>
        private static bool ImportTxt(string Filename)
        {
            string wpt, Coords, Name;
            double NorthVal, EastVal;

            FileStream strm1 = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            StreamReader file = new StreamReader(strm1, System.Text.Encoding.GetEncoding( 1252 ));

            while (file.Peek() >= 0)
            {
                wpt = file.ReadLine();
                Name = "";
                Coords = "";
                NorthVal = 0.0;
                EastVal = 0.0;

                // Each line is "coordinates;name", the form ExportTxt writes. The name keeps the
                // space that follows ';', and any further ';' cuts it short.
                string[] lArr = wpt.Split(';');
                if (lArr.Length > 0)
                {
                    Coords = lArr[0];
                }

                if (lArr.Length > 1)
                {
                    Name = lArr[1];
                }
                ParseCoords(Coords, ref NorthVal, ref EastVal);

                if (!AddWaypoint(Name, NorthVal, EastVal, "", null, InputType.TXT))
                {
                    file.Close();
                    strm1.Close();
                    ErrorStr = string.Format("Error adding waypoint");
                    return (false);
                }
            }

            file.Close();
            strm1.Close();

            return (true);
        }

        // Export data to .gpx file
        private static int ExportGpx(ListDictionary Lijstje, string Filename)
        {
            // create or load the xml file from disk
            XmlDocument xml = new XmlDocument();
            // Writes a GPX 1.0 document: a header with name, time, keywords and the bounds of the
            // whole list, then one <wpt> per waypoint whose form depends on the input type and on
            // /G. Returns the number of waypoints written, or 0 with ErrorStr set when the file
            // cannot be saved.
            XmlElement node;
            Waypoint point;

            // Start values outside any valid coordinate; an empty list writes them unchanged as
            // bounds.
            double minX = 200;
            double maxX = -200;
            double minY = 200;
            double maxY = -200;

            string Cmt = "";
            string Desc = "";
            string Url = "";
            string UrlName = "";
            WpType Type = WpType.WPTYPE_FINAL;
            string Sym = "";
            bool Found = false;
            bool Disabled = false;
            string Size = "";
            string gpxtype;
            int count = 0;

            // The bounds cover every entry, including any that the found filter skips below.
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;
                if (point.NorthVal < minY)
                {
                    minY = point.NorthVal;
                }

                if (point.NorthVal > maxY)
                {
                    maxY = point.NorthVal;
                }

                if (point.EastVal < minX)
                {
                    minX = point.EastVal;
                }

                if (point.EastVal > maxX)
                {
                    maxX = point.EastVal;
                }
            }

            XmlDeclaration xmldecl = xml.CreateXmlDeclaration("1.0", "utf-8", null);

            node = xml.CreateElement("gpx");
            // DocumentElement is still null, so the declaration is appended as the first node and
            // the root appended next follows it.
            xml.InsertBefore(xmldecl, xml.DocumentElement);
            node.SetAttribute("xmlns", "http://www.topografix.com/GPX/1/0");
            node.SetAttribute("creator", InternalName);
            node.SetAttribute("version", "1.0");
            node.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            node.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.topografix.com/GPX/1/0/1 http://www.topografix.com/GPX/1/0/1/gpx.xsd");
            xml.AppendChild(node);

            // LastChild is the root element appended just before.
            XmlNode parent = xml.LastChild;

            // Add headers
            parent.AppendChild(CreateXmlElement(xml, "name", string.Format("Cache Listing Generated by {0}", InternalName)));
            DateTime now = DateTime.Now;
            // Local time, written without a zone offset.
            parent.AppendChild(CreateXmlElement(xml, "time", string.Format( "{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second)));
            parent.AppendChild(CreateXmlElement(xml, "keywords","cache, geocache, waypoints"));
            node = xml.CreateElement("bounds");
            // Nine decimals; the comma replacement turns a culture's ',' decimal mark into the '.'
            // that GPX expects.
            node.SetAttribute("minlat", string.Format("{0:F9}",minY).Replace(',', '.'));
            node.SetAttribute("minlon", string.Format("{0:F9}",minX).Replace(',', '.'));
            node.SetAttribute("maxlat", string.Format("{0:F9}",maxY).Replace(',', '.'));
            node.SetAttribute("maxlon", string.Format("{0:F9}",maxX).Replace(',', '.'));
            parent.AppendChild(node);

            // Add the waypoints
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;
                switch (point.Type)
                {
                    case InputType.GPX:
                        switch (MyGpxInfoMode)
                        {
                            case GpxInfoMode.GPXINFO_ALL:
                                // Filter on 'Not Found'
                                if (FilterNotFound)
                                {
                                    // Get 'found' and 'disabled' info
                                    GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                                    if (Found)
                                    {
                                        // Leaves only the inner switch, so a found waypoint is
                                        // neither appended nor counted.
                                        break;
                                    }
                                }

                                // ImportNode copies the node with all its children into the output
                                // document; the input node stays where it was.
                                parent.AppendChild(xml.ImportNode(point.Xml, true));
                                count++;
                                break;
                            case GpxInfoMode.GPXINFO_REDUCED:
                                // Get 'found' and 'disabled' info
                                GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                                // Without /NF every waypoint passes, even one marked found.
                                if (!FilterNotFound || !Found)
                                {
                                    // Remove non-essential data
                                    XmlNode shortdesc = null;
                                    XmlNode longdesc = null;
                                    XmlNode logs = null;
                                    XmlNode tb = null;
                                    foreach (XmlNode node2 in point.Xml.SelectNodes(".//*"))
                                    {
                                        if (node2.Name == "groundspeak:short_description")
                                        {
                                            shortdesc = node2;
                                        }
                                        if (node2.Name == "groundspeak:long_description")
                                        {
                                            longdesc = node2;
                                        }
                                        if (node2.Name == "groundspeak:logs")
                                        {
                                            logs = node2;
                                        }
                                        if (node2.Name == "groundspeak:travelbugs")
                                        {
                                            tb = node2;
                                        }
                                    }

                                    // RemoveAll empties an element of children and attributes but
                                    // keeps the element. The change is made on the stored input
                                    // node, so it stays in effect for any later use of that node.
                                    if (shortdesc != null)
                                    {
                                        shortdesc.RemoveAll();
                                    }
                                    if (longdesc != null)
                                    {
                                        longdesc.RemoveAll();
                                    }
                                    if (logs != null)
                                    {
                                        logs.RemoveAll();
                                    }
                                    if (tb != null)
                                    {
                                        tb.RemoveAll();
                                    }

                                    parent.AppendChild(xml.ImportNode(point.Xml, true));
                                    count++;
                                }
                                break;
                            case GpxInfoMode.GPXINFO_REDUCED2:
                                // Get 'found' and 'disabled' info
                                GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                                if (!FilterNotFound || !Found)
                                {
                                    string tDesc = "";
                                    string tSize = "";
                                    string hints = "";
                                    XmlNode ndesc = null;
                                    XmlNode xcache = null;
                                    // Remove non-essential data
                                    foreach (XmlNode node2 in point.Xml.SelectNodes(".//*"))
                                    {
                                        if (node2.Name == "desc")
                                        {
                                            ndesc = node2;
                                            tDesc = node2.InnerText;
                                        }
                                        if (node2.Name == "groundspeak:cache")
                                        {
                                            xcache = node2;
                                        }
                                        if (node2.Name == "groundspeak:container")
                                        {
                                            tSize = node2.InnerText;
                                        }
                                        if (node2.Name == "groundspeak:encoded_hints")
                                        {
                                            hints = node2.InnerText;
                                        }
                                    }

                                    // Example: desc "Cache by X", size Small and hints "under
                                    // stone" give "Cache by X Size=Small", a line break, then
                                    // "under stone". Without hints only the size is appended; with
                                    // neither, desc stays as it was. The last <desc> found among
                                    // the descendants is the one rewritten.
                                    if (ndesc != null)
                                    {
                                        if (hints.Length > 0)
                                        {
                                            if (tSize.Length > 0)
                                            {
                                                ndesc.InnerText = string.Format("{0} Size={1}\r\n{2}", tDesc, tSize, hints);
                                            }
                                            else
                                            {
                                                ndesc.InnerText = string.Format("{0}\r\n{1}", tDesc, hints);
                                            }
                                        }
                                        else
                                        {
                                            if (tSize.Length > 0)
                                            {
                                                ndesc.InnerText = string.Format("{0} Size={1}", tDesc, tSize);
                                            }
                                        }
                                    }

                                    if (xcache != null)
                                    {
                                        // The cache element is removed from the stored node before
                                        // copying, so its data is gone from the output and from
                                        // the node.
                                        point.Xml.RemoveChild(xcache);
                                    }

                                    parent.AppendChild(xml.ImportNode(point.Xml, true));
                                    count++;
                                }
                                break;
                            case GpxInfoMode.GPXINFO_NAMECOORDS:
                                // Filter on 'Not Found'
                                if (FilterNotFound)
                                {
                                    // Get 'found' and 'disabled' info
                                    GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                                    if (Found)
                                    {
                                        break;
                                    }
                                }

                                // Name and coordinates only; every other element of the input is
                                // left out.
                                node = xml.CreateElement("wpt");
                                node.SetAttribute("lat", string.Format("{0:F9}", point.NorthVal).Replace(',', '.'));
                                node.SetAttribute("lon", string.Format("{0:F9}", point.EastVal).Replace(',', '.'));
                                node.AppendChild(CreateXmlElement(xml, "name", point.Name));
                                parent.AppendChild(node);
                                count++;
                                break;
                        }
                        break;
                    case InputType.LOC:
                        // Get 'found' and 'disabled' info
                        GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                        // LOC waypoints are rebuilt as GPX: desc from the LOC name text, url and
                        // urlname only when both are present, a sym, and a group|kind type.
                        if (!FilterNotFound || !Found)
                        {
                           node = xml.CreateElement("wpt");
                           node.SetAttribute("lat", string.Format("{0:F9}", point.NorthVal).Replace(',', '.'));
                           node.SetAttribute("lon", string.Format("{0:F9}", point.EastVal).Replace(',', '.'));
                           node.AppendChild(CreateXmlElement(xml, "name", point.Name));
                           if (Desc.Length > 0)
                           {
                               node.AppendChild(CreateXmlElement(xml, "desc", Desc));
                           }
                           if ((Url.Length > 0) && (UrlName.Length > 0))
                           {
                               node.AppendChild(CreateXmlElement(xml, "url", Url));
                               node.AppendChild(CreateXmlElement(xml, "urlname", UrlName));
                           }

                           switch (Type)
                           {
                               case WpType.WPTYPE_FINAL:
                               default:
                                   gpxtype = "Final Location";
                                   break;
                               case WpType.WPTYPE_PARKING:
                                   gpxtype = "Parking Area";
                                   break;
                               case WpType.WPTYPE_WP:
                                   gpxtype = "Stages of a Multicache";
                                   break;
                               case WpType.WPTYPE_REF:
                                   gpxtype = "Reference Point";
                                   break;
                               case WpType.WPTYPE_QUESTION:
                                   gpxtype = "Question to Answer";
                                   break;
                               case WpType.WPTYPE_TRAILHEAD:
                                   gpxtype = "Trailhead";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_TRAD:
                               case WpType.WPTYPE_GEOCACHE_MULTI:
                               case WpType.WPTYPE_GEOCACHE_MYSTERY:
                               case WpType.WPTYPE_GEOCACHE_VIRTUAL:
                               case WpType.WPTYPE_GEOCACHE_EARTH:
                               case WpType.WPTYPE_GEOCACHE_WEBCAM:
                               case WpType.WPTYPE_GEOCACHE_LETTER:
                               case WpType.WPTYPE_GEOCACHE_EVENT:
                               case WpType.WPTYPE_GEOCACHE_MEVENT:
                               case WpType.WPTYPE_GEOCACHE_TEVENT:
                               case WpType.WPTYPE_GEOCACHE_WHERIGO:
                               case WpType.WPTYPE_GEOCACHE_LOCLES:
                               case WpType.WPTYPE_GEOCACHE_APE:
                               case WpType.WPTYPE_GEOCACHE_MAZE:
                                   // Every cache kind gets the same two symbols, which
                                   // GetInfoFromXml reads back as found or not found.
                                   gpxtype = (Found) ? "Geocache Found" : "Geocache";
                                   break;
                           }
                           if (gpxtype.Length > 0)
                           {
                               node.AppendChild(CreateXmlElement(xml, "sym", gpxtype));
                           }

                           switch (Type)
                           {
                               default:
                               case WpType.WPTYPE_FINAL:
                                   gpxtype = "Waypoint|Final Location";
                                   break;
                               case WpType.WPTYPE_PARKING:
                                   gpxtype = "Waypoint|Parking Area";
                                   break;
                               case WpType.WPTYPE_WP:
                                   gpxtype = "Waypoint|Stages of a Multicache";
                                   break;
                               case WpType.WPTYPE_REF:
                                   gpxtype = "Waypoint|Reference Point";
                                   break;
                               case WpType.WPTYPE_QUESTION:
                                   gpxtype = "Waypoint|Question to Answer";
                                   break;
                               case WpType.WPTYPE_TRAILHEAD:
                                   gpxtype = "Waypoint|Trailhead";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_TRAD:
                                   gpxtype = "Geocache|Traditional Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_MULTI:
                                   gpxtype = "Geocache|Multi-cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_MYSTERY:
                                   gpxtype = "Geocache|Unknown Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_VIRTUAL:
                                   gpxtype = "Geocache|Virtual Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_EARTH:
                                   gpxtype = "Geocache|Earthcache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_WEBCAM:
                                   gpxtype = "Geocache|Webcam Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_LETTER:
                                   gpxtype = "Geocache|Letterbox Hybrid";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_EVENT:
                                   gpxtype = "Geocache|Event Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_MEVENT:
                                   gpxtype = "Geocache|Mega-Event Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_TEVENT:
                                   gpxtype = "Geocache|Cache In Trash Out Event";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_WHERIGO:
                                   gpxtype = "Geocache|Wherigo Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_LOCLES:
                                   gpxtype = "Geocache|Locationless (Reverse) Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_APE:
                                   gpxtype = "Geocache|Project APE Cache";
                                   break;
                               case WpType.WPTYPE_GEOCACHE_MAZE:
                                   gpxtype = "Geocache|GPS Adventures Exhibits";
                                   break;
                           }
                           // These texts are the ones GetWaypointTypeFromGpxString maps, so the
                           // type survives reading the file back; the mystery type is written as
                           // Unknown Cache.
                           node.AppendChild(CreateXmlElement(xml, "type", gpxtype));

                           parent.AppendChild(node);
                           count++;
                        }
                        break;
                    case InputType.OV2:
                    case InputType.CSV:
                    case InputType.TXT:
                       // OV2, CSV and TXT points carry no XML; a CSV comment becomes <desc>.
                       node = xml.CreateElement("wpt");
                       node.SetAttribute("lat", string.Format("{0:F9}", point.NorthVal).Replace(',', '.'));
                       node.SetAttribute("lon", string.Format("{0:F9}", point.EastVal).Replace(',', '.'));
                       node.AppendChild(CreateXmlElement(xml, "name", point.Name));
                       if (point.Comment.Length > 0)
                       {
                       node.AppendChild(CreateXmlElement(xml, "desc", point.Comment));
                       }
                       parent.AppendChild(node);
                       count++;
                       break;
                }
            }

            // save the file to disk
            try
            {
                // UTF8Encoding(false) writes no byte order mark, while the declaration still names
                // utf-8.
                StreamWriter output = new StreamWriter(Filename, false, new System.Text.UTF8Encoding(false) );
                xml.Save(output);
                output.Close();
            }
            catch (Exception ex)
            {
                ErrorStr = string.Format("Error writing file ({0})", ex.Message);
                // Returning 0 makes ExportFile print a count of zero next to the error.
                return (0);
            }
            return (count);
        }

        // Export data to .loc file
        private static int ExportLoc(ListDictionary Lijstje, string Filename)
        {
            // create or load the xml file from disk
            XmlDocument xml = new XmlDocument();
            // Writes a LOC document with one <waypoint> per entry: LOC input is copied, GPX input
            // is rebuilt from the fields GetInfoFromXml extracts, and OV2, CSV and TXT points get
            // a name and coordinates only. Under /NF found GPX and LOC entries are skipped, while
            // OV2, CSV and TXT points are always written. Returns the count written, or 0 on a
            // write error.
            XmlElement node;
            XmlElement node2;
            Waypoint point;

            string Cmt = "";
            string Desc = "";
            string Url = "";
            string UrlName = "";
            WpType Type = WpType.WPTYPE_FINAL;
            string Sym = "";
            bool Found = false;
            bool Disabled = false;
            string Size = "";
            int count = 0;

            XmlDeclaration xmldecl = xml.CreateXmlDeclaration("1.0", "utf-8", null);

           node = xml.CreateElement("loc");
           xml.InsertBefore(xmldecl, xml.DocumentElement);
           node.SetAttribute("version", "1.0");
           node.SetAttribute("src", InternalName);
           xml.AppendChild(node);

           XmlNode parent = xml.LastChild;

            // Add the waypoints
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;

                switch (point.Type)
                {
                    case InputType.GPX:
                       // Get 'found' and 'disabled' info
                       GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                       if (!FilterNotFound || !Found)
                       {
                          node = xml.CreateElement("waypoint");
                          // The GPX <desc> becomes the visible name text and the waypoint name its
                          // id; ImportLoc later takes the id as the key and GetInfoFromXml the
                          // text as description.
                          node2 = CreateXmlElement(xml, "name", Desc);
                          node2.SetAttribute("id", point.Name);
                          node.AppendChild(node2);

                          node2 = CreateXmlElement(xml, "coord", "");
                          node2.SetAttribute("lat", string.Format("{0:F9}", point.NorthVal).Replace(',', '.'));
                          node2.SetAttribute("lon", string.Format("{0:F9}", point.EastVal).Replace(',', '.'));
                          node.AppendChild(node2);

                          // Sym is reused as scratch for the LOC type text; GetInfoFromXml resets
                          // it for every waypoint.
                          switch (Type)
                          {
                              case WpType.WPTYPE_FINAL:
                              default:
                                  Sym = "Final Location";
                                  break;
                              case WpType.WPTYPE_PARKING:
                                  Sym = "Parking Area";
                                  break;
                              case WpType.WPTYPE_WP:
                                  Sym = "Stages of a Multicache";
                                  break;
                              case WpType.WPTYPE_REF:
                                  Sym = "Reference Point";
                                  break;
                              case WpType.WPTYPE_QUESTION:
                                  Sym = "Question to Answer";
                                  break;
                              case WpType.WPTYPE_TRAILHEAD:
                                  Sym = "Trailhead";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_TRAD:
                                  Sym = "Traditional Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_MULTI:
                                  Sym = "Multi-cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_MYSTERY:
                                  Sym = "Mystery Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_VIRTUAL:
                                  Sym = "Virtual Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_EARTH:
                                  Sym = "Earthcache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_WEBCAM:
                                  Sym = "Webcam Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_LETTER:
                                  Sym = "Letterbox Hybrid";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_EVENT:
                                  Sym = "Event Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_MEVENT:
                                  Sym = "Mega-Event Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_TEVENT:
                                  Sym = "Cache In Trash Out Event";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_WHERIGO:
                                  Sym = "Wherigo Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_LOCLES:
                                  Sym = "Locationless (Reverse) Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_APE:
                                  Sym = "Project APE Cache";
                                  break;
                              case WpType.WPTYPE_GEOCACHE_MAZE:
                                  Sym = "GPS Adventures Exhibits";
                                  break;
                          }
                          node.AppendChild(CreateXmlElement(xml, "type", Sym));

                          node2 = CreateXmlElement(xml, "link", Url);
                          // UrlName becomes the text attribute, which GetInfoFromXml reads back as
                          // the link caption unless it is "Cache Details".
                          node2.SetAttribute("text", UrlName);
                          node.AppendChild(node2);

                          parent.AppendChild(node);
                          count++;
                       }
                       break;
                    case InputType.LOC:
                        // Get 'found' and 'disabled' info
                        if (FilterNotFound)
                        {
                            GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                            if (Found)
                            {
                                break;
                            }
                        }
                        parent.AppendChild(xml.ImportNode(point.Xml, true));
                        count++;
                        break;
                    case InputType.OV2:
                    case InputType.CSV:
                    case InputType.TXT:
                       node = xml.CreateElement("waypoint");
                       // A CSV comment, when present, takes the place of the description; the name
                       // is always the id.
                       if (point.Comment.Length > 0)
                       {
                           node2 = CreateXmlElement(xml, "name", point.Comment);
                       }
                       else
                       {
                           node2 = CreateXmlElement(xml, "name", point.Name);
                       }
                       node2.SetAttribute("id", point.Name);
                       node.AppendChild(node2);

                       node2 = CreateXmlElement(xml, "coord", "");
                       node2.SetAttribute("lat", string.Format("{0:F9}", point.NorthVal).Replace(',', '.'));
                       node2.SetAttribute("lon", string.Format("{0:F9}", point.EastVal).Replace(',', '.'));
                       node.AppendChild(node2);

                       parent.AppendChild(node);
                       count++;
                       break;
                }
            }

            // save the file to disk
            try
            {
                StreamWriter output = new StreamWriter(Filename, false, new System.Text.UTF8Encoding(false));
                xml.Save(output);
                output.Close();
            }
            catch (Exception ex)
            {
                ErrorStr = string.Format("Error writing file ({0})", ex.Message);
                return (0);
            }
            return (count);
        }

        // Export data to .ov2 file
        private static int ExportOv2(ListDictionary Lijstje, string Filename)
        {
            // Writes the binary point file in two passes over the list. The first pass works out
            // captions, total size and bounds so the type 1 header can be written first; the
            // second writes one type 2 record per waypoint. Both passes skip found GPX and LOC
            // entries under /NF, so the size in the header matches the records that follow.
            // Returns the number of point records written.
            double minX = 200;
            double maxX = -200;
            double minY = 200;
            double maxY = -200;
            double NorthVal = 0;
            double EastVal = 0;
            string name = "";
            string Desc = "";
            string Url = "";
            string UrlName = "";
            WpType Type = WpType.WPTYPE_FINAL;
            string Sym = "";
            bool Found = false;
            bool Disabled = false;
            string Size = "";

            Waypoint point;
            byte[] strname;
            Encoding officialEncoding = Encoding.GetEncoding(1252);

            int count=0;
            // The header record itself is 21 bytes: type byte, length and four 32-bit bounds.
            int sizerecs = 21;
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;
                NorthVal = point.NorthVal;
                EastVal = point.EastVal;

                switch (point.Type)
                {
                    case InputType.GPX:
                    case InputType.LOC:
                        // Get 'found' and 'disabled' info
                        GetInfoFromXml(point, ref Desc, ref Url, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                        if (FilterNotFound)
                        {
                            if (Found)
                            {
                                continue;
                            }
                        }

                        // The caption follows /N through CalcOv2Naam, using the description and
                        // link caption from GetInfoFromXml.
                        name = CalcOv2Naam(MyOv2NameMode, point.Name, Desc, UrlName, Disabled, Size);
                        break;
                    case InputType.OV2:
                    case InputType.CSV:
                    case InputType.TXT:
                        // Points without XML keep their stored name regardless of /N.
                        name = point.Name;
                        break;
                }

                // Decode HTML entities in the name
                name = HttpUtility.HtmlDecode(name);

                // Get total size of text
                strname = officialEncoding.GetBytes( name );
                // Each point record is 13 header bytes plus the name and its terminating zero,
                // which is 14 plus the name length counted here without the zero.
                sizerecs += 14 + strname.Length;

                if (NorthVal < minY)
                {
                    minY = NorthVal;
                }

                if (NorthVal > maxY)
                {
                    maxY = NorthVal;
                }

                if (EastVal < minX)
                {
                    minX = EastVal;
                }

                if (EastVal > maxX)
                {
                    maxX = EastVal;
                }

            }

            // Create file
            FileStream strm1 = new FileStream(Filename, FileMode.Create);
            BinaryWriter wtr = new BinaryWriter(strm1);

            wtr.Write((byte)(1));   // Recordtype 1
            wtr.Write(sizerecs);   // Recordlength 21 + total length of strings
            // Bounds are in 1/100000 degree, longitude before latitude and maximum before minimum;
            // adding 0.5 before truncation rounds positive values, so 4.49205 is written as
            // 449205.
            wtr.Write((int)((maxX * 100000.0) + 0.5));
            wtr.Write((int)((maxY * 100000.0) + 0.5));
            wtr.Write((int)((minX * 100000.0) + 0.5));
            wtr.Write((int)((minY * 100000.0) + 0.5));

            // Write all waypoints
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;
                NorthVal = point.NorthVal;
                EastVal = point.EastVal;

                switch (point.Type)
                {
                    case InputType.GPX:
                    case InputType.LOC:
                        // Get 'found' and 'disabled' info
                        GetInfoFromXml(point, ref Desc, ref Url, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);
                        if (FilterNotFound)
                        {
                            if (Found)
                            {
                                continue;
                            }
                        }

                        name = CalcOv2Naam(MyOv2NameMode, point.Name, Desc, UrlName, Disabled, Size);
                        break;
                    case InputType.OV2:
                    case InputType.CSV:
                    case InputType.TXT:
                        name = point.Name;
                        break;
                }

                // Add final null
                name += (char)(0);

                // Decode HTML entities in the name
                name = HttpUtility.HtmlDecode(name);

                // Convert to ANSI
                strname = officialEncoding.GetBytes( name );

                // The record length counts the terminator: for "GC1" strname has 4 bytes and the
                // length is 17, which ImportOv2 turns back into a 4-byte name.
                sizerecs = 14 + strname.Length - 1;
                wtr.Write((byte)(2));   // Recordtype 2
                wtr.Write(sizerecs);   // Recordlength
                // Same scaling and rounding as the header; longitude comes before latitude, the
                // order ImportOv2 reads.
                wtr.Write((int)((point.EastVal * 100000.0) + 0.5));
                wtr.Write((int)((point.NorthVal * 100000.0) + 0.5));
                wtr.Write( strname, 0 , strname.Length );
                count++;
            }
            wtr.Close();
            strm1.Close();
            return (count);
        }

        // Export data to .csv file
        private static int ExportCsv(ListDictionary Lijstje, string Filename)
        {
            // Writes one line per waypoint in code page 1252: longitude and latitude with six
            // decimals, the quoted caption and, when not empty, a quoted comment, so ImportCsv can
            // read the file back. The comment's source depends on /C and on the input type.
            Waypoint point;
            string wpt;

            string Cmt = "";
            string Desc = "";
            string Url = "";
            string UrlName = "";
            WpType Type = WpType.WPTYPE_FINAL;
            string Sym = "";
            bool Found = false;
            bool Disabled = false;
            string Size = "";

            string Comment;

            int count = 0;

            FileStream strm1 = new FileStream(Filename, FileMode.Create);
            StreamWriter wtr = new StreamWriter(strm1, System.Text.Encoding.GetEncoding( 1252 ));
 
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;

                Comment = "";
                // Called for every input type, so the found lists filter OV2, CSV and TXT
                // waypoints too. Cmt receives the GPX <cmt>, which the CMT and DESCCMT modes use.
                GetInfoFromXml(point, ref Desc, ref Cmt, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);

                switch (point.Type)
                {
                    case InputType.GPX:
                        switch (MyCsvCommentMode)
                        {
                            default:
                            case CsvCommentMode.NONE:
                                Comment = "";
                                break;
                            case CsvCommentMode.DESC:
                                Comment = Desc;
                                break;
                            case CsvCommentMode.URLNAME:
                                Comment = UrlName;
                                break;
                            case CsvCommentMode.CMT:
                                Comment = Cmt;
                                break;
                            case CsvCommentMode.DESCCMT:
                                Comment = Desc + "\r\n" + Cmt;
                                break;
                            case CsvCommentMode.INFO:
                                // Get size from XML
                                string sSize = "";
                                string hints = "";
                                // Searches all descendants; the last container and hints elements
                                // found are the ones used.
                                foreach (XmlNode node2 in point.Xml.SelectNodes(".//*"))
                                {
                                    if (node2.Name == "groundspeak:container")
                                    {
                                        sSize = node2.InnerText;
                                    }
                                    if (node2.Name == "groundspeak:encoded_hints")
                                    {
                                        hints = node2.InnerText;
                                    }
                                }

                                // First line = Size
                                Comment = "";

                                if (sSize.Length > 0)
                                {
                                    Comment += string.Format("Size={0}", sSize);
                                }

                                if (hints.Length > 0)
                                {
                                    if (Comment.Length > 0)
                                    {
                                        Comment += "\r\n";
                                    }

                                    Comment += string.Format("{0}", hints);
                                }
                                break;
                            case CsvCommentMode.INFOSHORT:
                                // Get size from XML
                                string sShort = "";
                                sSize = "";
                                hints = "";
                                foreach (XmlNode node2 in point.Xml.SelectNodes(".//*"))
                                {
                                    if (node2.Name == "groundspeak:short_description")
                                    {
                                        sShort = node2.InnerText;
                                    }
                                    if (node2.Name == "groundspeak:container")
                                    {
                                        sSize = node2.InnerText;
                                    }
                                    if (node2.Name == "groundspeak:encoded_hints")
                                    {
                                        hints = node2.InnerText;
                                    }
                                }

                                // Only the short description is stripped of HTML; the hints are
                                // used as they are.
                                sShort = Html2Text(sShort);

                                // First line = Size
                                Comment = "";

                                if (sSize.Length > 0)
                                {
                                    Comment += string.Format("Size={0}", sSize);
                                }

                                if (hints.Length > 0)
                                {
                                    if (Comment.Length > 0)
                                    {
                                        Comment += "\r\n";
                                    }

                                    Comment += string.Format("{0}", hints);
                                }

                                // Result layout: "Size=Small", a line break, the hints, then a
                                // dashed line and the short description. Each part is skipped when
                                // empty, and a separator only appears after earlier text.
                                if (sShort.Length > 0)
                                {
                                    if (Comment.Length > 0)
                                    {
                                        Comment += "\r\n- - - - -\r\n";
                                    }

                                    Comment += string.Format("{0}", sShort);
                                }

                                break;

                        }
                        break;
                    case InputType.LOC:
                        switch (MyCsvCommentMode)
                        {
                            default:
                            case CsvCommentMode.NONE:
                                Comment = "";
                                break;
                            case CsvCommentMode.DESC:
                                Comment = Desc;
                                break;
                            case CsvCommentMode.URLNAME:
                                Comment = UrlName;
                                break;
                            case CsvCommentMode.CMT:
                                Comment = "";
                                break;
                            case CsvCommentMode.DESCCMT:
                                Comment = Desc;
                                break;
                            case CsvCommentMode.INFO:
                                Comment = "";
                                break;
                        }
                        break;
                    case InputType.CSV:
                        // CSV input keeps its stored comment whatever /C says; OV2 and TXT input
                        // keep the empty comment.
                        Comment = point.Comment;
                        break;
                }

               if (!FilterNotFound || !Found)
               {
                   // Create Name (lat,lon,Name,Comment)
                   string caption = CalcOv2Naam(MyOv2NameMode, point.Name, Desc, UrlName, Disabled, Size);
                   caption = UtfEncode(caption);

                   // Replace invalid character
                   caption = caption.Replace( '\"', '\'' );
                   Comment = UtfEncode(Comment);

                    // Replace invalid character
                   Comment = Comment.Replace( '\"', '\'' );
                   // Double quotes were turned into apostrophes above because SplitCsv treats
                   // every '"' as a quote toggle, and a stray one would make it swallow the commas
                   // that follow. Example line: 4.492050,51.688170,"GC123","Size=Small".
                   if (Comment.Length > 0)
                   {
                    wpt = string.Format("{0},{1},\"{2}\",\"{3}\"", string.Format("{0:F6}", point.EastVal).Replace(',', '.'), string.Format("{0:F6}", point.NorthVal).Replace(',', '.'), caption, Comment);
                   }
                   else
                   {
                    wpt = string.Format("{0},{1},\"{2}\"", string.Format("{0:F6}", point.EastVal).Replace(',', '.'), string.Format("{0:F6}", point.NorthVal).Replace(',', '.'), caption);
                   }

                   // Write it to the outfile ...
                   wtr.WriteLine( wpt );
                   count++;
               }
            }

            wtr.Close();
            strm1.Close();

            return (count);
        }

        // Export data to .txt file
        private static int ExportTxt(ListDictionary Lijstje, string Filename)
        {
            // Writes lines such as N 51° 41.290 E 4° 29.523 ; GC123 in code page 1252, with the
            // caption built from /N and found entries skipped under /NF. A negative value keeps
            // its minus sign after the letter, which ParseCoords reads back as south or west.
            Waypoint point;
            string wpt;
            string Desc = "";
            string Url = "";
            string UrlName = "";
            WpType Type = WpType.WPTYPE_FINAL;
            string Sym = "";
            bool Found = false;
            bool Disabled = false;
            string Size = "";

            int count = 0;

            FileStream strm1 = new FileStream(Filename, FileMode.Create);
            StreamWriter wtr = new StreamWriter(strm1, System.Text.Encoding.GetEncoding( 1252 ));
 
            foreach (DictionaryEntry x in Lijstje)
            {
                point = (Waypoint)x.Value;
                GetInfoFromXml(point, ref Desc, ref Url, ref Type, ref Sym, ref UrlName, ref Url, ref Found, ref Disabled, ref Size);

               if (!FilterNotFound || !Found)
               {
                        // Create Name (lat,lon,Name,Comment)
                   string caption = CalcOv2Naam(MyOv2NameMode, point.Name, Desc, UrlName, Disabled, Size);
                   caption = UtfEncode(caption);

                   // Create line
                   wpt = string.Format("N {0} E {1} ; {2}", FormatCoordinate(point.NorthVal), FormatCoordinate(point.EastVal), caption.Replace("\"", "'"));

                   // Write it to the output file ...
                   wtr.WriteLine(wpt);
                   count++;
               }
            }

            wtr.Close();
            strm1.Close();

            return (count);
        }

        // Write list to .gpx, .loc, .ov2 or .csv file
        private static void ExportFile( ListDictionary Lijstje, string Filename )
        {
            // Cleared so the message printed below can only come from this export.
            ErrorStr = "";

            int count = 0;
            // The format follows the extension, ignoring case; any other extension writes nothing
            // and reports a count of 0.
            if (Path.GetExtension(Filename).ToLower() == ".gpx")
            {
                count = ExportGpx( Lijstje, Filename );
            }
            else if (Path.GetExtension(Filename).ToLower() == ".loc")
            {
                count = ExportLoc(Lijstje, Filename);
            }
            else if (Path.GetExtension(Filename).ToLower() == ".ov2")
            {
                count = ExportOv2( Lijstje, Filename );
            }
            else if (Path.GetExtension(Filename).ToLower() == ".csv")
            {
                count = ExportCsv( Lijstje, Filename );
            }
            else if (Path.GetExtension(Filename).ToLower() == ".txt")
            {
                count = ExportTxt( Lijstje, Filename );
            }

            // Write file...
            Console.Write("Creating {0,-27} {1,6:D}", Filename, count);
            if (ErrorStr.Length > 0)
            {
                Console.Write("   {0}",ErrorStr);
            }
            Console.WriteLine("");
        }

        // Main starting point
        static void Main(string[] args)
        {
            // Code page 1252, used by the OV2, CSV and TXT readers and writers and by UtfEncode,
            // is on .NET Core only available once this provider is registered, so it has to run
            // before any of them.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Console.WriteLine(string.Format("{0} - Waypoint Merge/Split/Convert Tool - {1}", InternalName, InternalVersion));

            // Minimum number of parameters
            if (args.Length < 2)
            {
                // At least two arguments are needed in any mode: one output and one more name.
                Console.WriteLine("");
                Console.WriteLine("Incorrect number of parameters.");
                return;
            }

            string curstr;
            // Starttime
            DateTime dtm;
            dtm = DateTime.Now;
            // Ticks are 100 ns units; the report below divides by TimeSpan.TicksPerSecond.
            long ticksstart = dtm.Ticks;

            // Reset number of expected outfiles
            int outfiles = 1;

            // Initialize output lists
            LijstjeTrad = new ListDictionary();
            LijstjeMulti = new ListDictionary();
            LijstjeMystery = new ListDictionary();
            LijstjeEarth = new ListDictionary();
            LijstjeWherigo = new ListDictionary();
            LijstjeLetter = new ListDictionary();
            LijstjeEvent = new ListDictionary();
            LijstjeWebcam = new ListDictionary();
            LijstjeVirtual = new ListDictionary();
            LijstjeRest = new ListDictionary();
            LijstjeFound = new ListDictionary();

            // Initialize lists
            System.Collections.Specialized.StringCollection infiles = new System.Collections.Specialized.StringCollection();
            // verwerk receives the input patterns and outfils the output names, both split off
            // from infiles below.
            System.Collections.Specialized.StringCollection verwerk = new System.Collections.Specialized.StringCollection();
            System.Collections.Specialized.StringCollection outfils = new System.Collections.Specialized.StringCollection();

            // Assume all parameters are file names (and not options)
            // When option is found, use its value instead
            for (int i = 0; i < args.Length; i++)
            {
                // An argument starting with '/' is an option; every other argument, in order, is a
                // file name or the split value.
                if (args[i][0] == '/')
                {
                    string keyword = "";
                    string val = "";
                    // Upper-casing the whole option makes keywords and values case-insensitive;
                    // text after a second '=' is ignored.
                    string[] valarr = args[i].ToUpper().Substring(1).Split('=');
                    if (valarr.Length >= 1)
                    {
                        keyword = valarr[0];
                    }

                    if (valarr.Length >= 2)
                    {
                        val = valarr[1];
                    }

                    switch (keyword)
                    {
                        case "SPLIT": // Split on geocaches and wp's
                            MyWorkMode = WorkMode.TYPES;
                            break;
                        case "SPLIT2": // Split on more types
                            MyWorkMode = WorkMode.TYPES2;
                            break;
                        case "SPLITW": // Two lists, one for geocaches, one for additional waypoints
                            MyWorkMode = WorkMode.TYPESW;
                            break;
                        case "PARKING": // Separate parking areas
                            MyWorkMode = WorkMode.PARKING;
                            break;
                        case "NS":
                            MyWorkMode = WorkMode.NZ_COORD;
                            break;
                        case "EW":
                            MyWorkMode = WorkMode.EW_COORD;
                            break;
                        case "HV":
                            MyWorkMode = WorkMode.HARINGVLIET;
                            break;
                        case "NAME":
                        case "N":
                            // An option without '=' leaves the mode empty, which CalcOv2Naam
                            // treats as the bare name. X and S also switch on the extra data
                            // GetInfoFromXml collects.
                            MyOv2NameMode = val;
                            TagDisabled = MyOv2NameMode.Contains("X");
                            TagSize = MyOv2NameMode.Contains("S");
                            break;
                        case "DUP":
                        case "D":
                            switch (val)
                            {
                                case "K":
                                    MyWpAddMode = WpAddMode.WPADD_KEEPORG;
                                    break;
                                case "R":
                                    MyWpAddMode = WpAddMode.WPADD_REPLACE;
                                    break;
                                case "A":
                                    MyWpAddMode = WpAddMode.WPADD_ALLOWDUPS;
                                    break;
                                default:
                                    // A number selects the mode by its position in WpAddMode, so
                                    // /D=1 means replace.
                                    MyWpAddMode = (WpAddMode)(Convert.ToInt16(val));
                                    break;
                            }
                            break;
                        case "GPX":
                        case "G":
                            switch (val)
                            {
                                case "A":
                                    MyGpxInfoMode = GpxInfoMode.GPXINFO_ALL;
                                    break;
                                case "RG":
                                    MyGpxInfoMode = GpxInfoMode.GPXINFO_REDUCED;
                                    break;
                                case "R":
                                    MyGpxInfoMode = GpxInfoMode.GPXINFO_REDUCED2;
                                    break;
                                case "NC":
                                    MyGpxInfoMode = GpxInfoMode.GPXINFO_NAMECOORDS;
                                    break;
                                default:
                                    // A number selects by position here too: /G=3 is name and
                                    // coordinates only.
                                    MyGpxInfoMode = (GpxInfoMode)(Convert.ToInt16(val));
                                    break;
                            }
                            break;
                        case "VERBOSE":
                        case "V":
                            switch (val)
                            {
                                case "F":
                                    MyVerboseMode = VerboseMode.FILES;
                                    break;
                                case "W":
                                    MyVerboseMode = VerboseMode.WAYPOINTS;
                                    break;
                                case "G":
                                    MyVerboseMode = VerboseMode.GEOCACHING;
                                    break;
                                default:
                                    MyVerboseMode = (VerboseMode)(Convert.ToInt16(val));
                                    break;
                            }
                            break;
                        case "CSVCMT":
                        case "C":
                            switch (val)
                            {
                                case "N":
                                    MyCsvCommentMode = CsvCommentMode.NONE;
                                    break;
                                case "D":
                                    MyCsvCommentMode = CsvCommentMode.DESC;
                                    break;
                                case "U":
                                    MyCsvCommentMode = CsvCommentMode.URLNAME;
                                    break;
                                case "C":
                                    MyCsvCommentMode = CsvCommentMode.CMT;
                                    break;
                                case "DC":
                                    MyCsvCommentMode = CsvCommentMode.DESCCMT;
                                    break;
                                case "I":
                                    MyCsvCommentMode = CsvCommentMode.INFO;
                                    break;
                                case "IS":
                                    MyCsvCommentMode = CsvCommentMode.INFOSHORT;
                                    break;
                                default:
                                    // Unlike the other options, an unrecognised /C value falls
                                    // back to no comment instead of being read as a number.
                                    MyCsvCommentMode = CsvCommentMode.NONE;
                                    break;
                            }
                            break;
                        case "NOTFOUND":
                        case "NF":
                            FilterNotFound = true;
                            break;
                        case "SHOWTIME":
                        case "ST":
                            ShowTime = true;
                            break;
                        case "FIXUTF":
                            FixUtf8 = true;
                            break;
                        default:
                            Console.WriteLine("Unknown option");
                            break;
                    }
                }
                else
                {
                    // File arguments keep their original case; the GEOCACHING output later
                    // searches them for "wpts".
                    infiles.Add(args[i]);
                }
            }

            // Check if enough files given
            switch (MyWorkMode)
            {
                // These output counts match the lists exported at the end, one list per output, so
                // changing one side needs the other changed too.
                case WorkMode.SINGLE:
                    outfiles = 1;
                    break;
                case WorkMode.TYPES:
                    outfiles = 5;
                    break;
                case WorkMode.TYPES2:
                    outfiles = 10;
                    break;
                case WorkMode.TYPESW:
                    outfiles = 2;
                    break;
                case WorkMode.PARKING:
                    outfiles = 1;
                    break;
                case WorkMode.NZ_COORD:
                    outfiles = 2;
                    break;
                case WorkMode.EW_COORD:
                    outfiles = 2;
                    break;
                case WorkMode.HARINGVLIET:
                    outfiles = 2;
                    break;
                default:
                    outfiles = 1;
                    break;
            }

            // Only the outputs are required; with no inputs the export still runs and writes empty
            // files.
            if (infiles.Count < outfiles)
            {
                Console.WriteLine("");
                Console.WriteLine("Error : not enough files entered");
                return;
            }

            // Get output files
           for (int i = 0; i < infiles.Count; i++)
           {
              // The first outfiles names are outputs in list order: with /NS north.gpx south.gpx
              // 52 in*.gpx, north.gpx takes latitudes above 52, south.gpx the rest, and in*.gpx is
              // the input pattern.
              if (i < outfiles)
              {
                 outfils.Add( infiles[i] );
              }
              else
              {
                  // Only the argument right after the outputs can be the split value, and only for
                  // /NS and /EW; it must parse as an invariant-culture number once ',' is turned
                  // into '.'.
                  if ((i == outfiles) && ((MyWorkMode == WorkMode.NZ_COORD) || (MyWorkMode == WorkMode.EW_COORD)) && double.TryParse(infiles[i].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                  {
                      // Threshold for N/S and E/W processing, when the argument after the outputs
                      // is a number; otherwise it is the first input and SplitCoord stays 0
                      SplitCoord = ToDouble( infiles[i] );
                  }
                  else
                  {
                     verwerk.Add( infiles[i] );
                  }
               }
            }


            // Found lists are loaded before any input so every export can check them. Both names
            // are relative to the current directory, and a missing file only sets ErrorStr, with
            // the second call's message replacing the first's.
            if (FilterNotFound)
            {
               ErrorStr = "";

               // Import Myfounds.gpx
                ImportGpxFounds( "myfounds.gpx" );
                ImportGpxFounds( "mycaches.gpx" );

               // Printed even when empty, which gives a blank line.
               Console.WriteLine("{0}", ErrorStr);
            }


           // Import lists
           foreach (string pattern in verwerk)
           {
              // Removing '*' turns a pattern such as data\*.gpx into data\.gpx, whose directory
              // part is data; the file-name part of the original pattern, *.gpx, then serves as
              // the search pattern.
              curstr = pattern.Replace("*", "");
              string path = Path.GetDirectoryName(Path.GetFullPath(curstr));
              string filename = Path.GetFileName(pattern);

              // Get all files matching filename in curstr
              foreach (string found in Directory.GetFiles(path, filename))
              {
                 // Counters and error are reset per matching file, so each report line covers one
                 // file.
                 Count = 0;
                 New = 0;
                 Replaced = 0;

                 ErrorStr = "";
                 // The reader is chosen by the pattern's extension, not the found file's; a
                 // pattern with any other extension still lists matching files but reads none of
                 // them.
                 if (Path.GetExtension(pattern).ToLower() == ".gpx")
                 {
                    ImportGpx( found );
                 }
                 else if (Path.GetExtension(pattern).ToLower() == ".loc")
                 {
                    ImportLoc(found);
                 }
                 else if (Path.GetExtension(pattern).ToLower() == ".ov2")
                 {
                    ImportOv2( found );
                 }
                 else if (Path.GetExtension(pattern).ToLower() == ".csv")
                 {
                    ImportCsv( found );
                 }
                 else if (Path.GetExtension(pattern).ToLower() == ".txt")
                 {
                    ImportTxt( found );
                 }

                 switch (MyVerboseMode)
                 {
                     case VerboseMode.FILES:
                         Console.Write("Processing {0,-20}", Path.GetFileName(found));
                         if (ErrorStr.Length > 0)
                         {
                             Console.Write("   {0}", ErrorStr);
                         }
                         Console.WriteLine("");
                         break;
                     case VerboseMode.WAYPOINTS:
                         Console.Write("{0,-24}", Path.GetFileName(found));
                         if (ErrorStr.Length > 0)
                         {
                             Console.WriteLine("   {0}", ErrorStr);
                         }
                         else
                         {
                             Console.WriteLine("   Waypoints: {0,5:D}    Added: {1,5:D}   Replaced: {2,5:D}", Count, New, Replaced);
                         }
                         break;
                     case VerboseMode.GEOCACHING:
                         string full = " ";
                         // Files whose pattern contains "wpts" are never flagged; others get '!'
                         // when they hold more than 980 waypoints.
                         if (!pattern.Contains("wpts"))
                         {
                             // Waypoints not yet merged
                             if (Count > 980)
                             {
                                 full = "!";
                             }
                         }
                         Console.Write("{0,-24}", Path.GetFileName(found));
                         if(ErrorStr.Length > 0)
                         {
                             Console.WriteLine("   {0}",ErrorStr);
                         }
                         else
                         {
                             Console.WriteLine("   Waypoints: {0,5:D} {3}    Added: {1,5:D}   Replaced: {2,5:D}", Count, New, Replaced, full);
                        }
                        break;
                 }
              }
           }

            // Export lists
           switch (MyWorkMode)
           {
               // SINGLE and PARKING both export LijstjeTrad only.
               case WorkMode.SINGLE:
               case WorkMode.PARKING:
                   ExportFile(LijstjeTrad, outfils[0]);
                   break;
               case WorkMode.TYPES:
                   ExportFile(LijstjeTrad, outfils[0]);
                   ExportFile(LijstjeMulti, outfils[1]);
                   ExportFile(LijstjeMystery, outfils[2]);
                   ExportFile(LijstjeEarth, outfils[3]);
                   ExportFile(LijstjeRest, outfils[4]);
                   break;
               case WorkMode.TYPES2:
                   ExportFile(LijstjeTrad, outfils[0]);
                   ExportFile(LijstjeMulti, outfils[1]);
                   ExportFile(LijstjeMystery, outfils[2]);
                   ExportFile(LijstjeEarth, outfils[3]);
                   ExportFile(LijstjeWherigo, outfils[4]);
                   ExportFile(LijstjeLetter, outfils[5]);
                   ExportFile(LijstjeEvent, outfils[6]);
                   ExportFile(LijstjeWebcam, outfils[7]);
                   ExportFile(LijstjeVirtual, outfils[8]);
                   ExportFile(LijstjeRest, outfils[9]);
                   break;
               case WorkMode.TYPESW:
               case WorkMode.NZ_COORD:
               case WorkMode.EW_COORD:
               case WorkMode.HARINGVLIET:
                   ExportFile(LijstjeTrad, outfils[0]);
                   ExportFile(LijstjeMulti, outfils[1]);
                   break;
           }

            // Endtime
            dtm = DateTime.Now;
            long ticksEnd = dtm.Ticks;

            if (ShowTime)
            {
                // Long division truncates: a run of 2.7 seconds, 27,000,000 ticks, prints Elapsed
                // 2 seconds.
                Console.WriteLine("Elapsed {0} seconds\r\n", ((ticksEnd - ticksstart) / TimeSpan.TicksPerSecond));
            }

        }
    }
}
