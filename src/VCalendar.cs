/*
 * Parses calendar text made of NAME;PARAM=VALUE:VALUE lines into top-level properties and a list
 * of events. Read first unfolds the input into Lines, appending each line that begins with a tab
 * or space to the previous entry's value. It then walks Lines a second time through the shared
 * Index cursor. On BEGIN:VEVENT the calendar hands itself to VEvent.Read, which advances the same
 * cursor up to END:VEVENT, so the outer loop resumes after the event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalvalin.Basics
{
    /// <summary>
    /// Microsoft Outlook IPC export File iCalendar (.vcs)
    /// </summary>
    public class VCalendar
    {
        /// <summary>
        /// Cursor into Lines shared by ReadLine, EndOfStream and VEvent.Read; Read does not reset
        /// it.
        /// </summary>
        internal int Index = 0;

        public string Version;
        public string ProdId;
        public CalendarScale CalScale = CalendarScale.GREGORIAN;
        public string Method;
        public List<VEvent> Events = new List<VEvent>();
        public List<VLine> Lines = new List<VLine>();

        public void Read(string fileName)
        {
            using (StreamReader r = new StreamReader(fileName, Encoding.UTF8))
                Read(r);
        }

        public void Read(StreamReader reader)
        {
            VLine vl = null;
            // Empty lines also get an empty Name and are appended here like continuations, adding
            // nothing because their Value is null. A continuation before the first named line is
            // dropped.
            while (!reader.EndOfStream)
            {
                VLine line = new VLine(reader.ReadLine());
                if (String.IsNullOrEmpty(line.Name))  // zeile beginnt mit tab das heisst es handelt sich um einen längeren wert
                {
                    if (vl != null)
                        vl.Value += line.Value;
                }
                else
                {
                    Lines.Add(line);
                    vl = line;
                }
            }
            while (!EndOfStream)
            {
                VLine line = ReadLine();
                if (line.Eq("VERSION")) Version = line.Value;
                if (line.Eq("PRODID")) ProdId = line.Value;
                // Any CALSCALE value leaves the scale Gregorian.
                if (line.Eq("CALSCALE")) CalScale = CalendarScale.GREGORIAN;
                if (line.Eq("METHOD")) Method = line.Value;
                // Other BEGIN blocks are not skipped here; this loop scans their lines like
                // top-level ones.
                if (line.Eq("BEGIN") && Zeichen.Eq(line.Value, "VEVENT"))
                {
                    VEvent ve = new VEvent();
                    ve.Read(this);
                    Events.Add(ve);
                }
            }
        }


        public VLine ReadLine()
        {
            // Returns the current line and advances; past the end it throws
            // ArgumentOutOfRangeException, so callers test EndOfStream first.
            return Lines[Index++];
        }

        public bool EndOfStream => Index >= Lines.Count;

        public static DateTime ToDateTime(string line)
        {
            // Reads a basic yyyyMMdd[THHmm[ss]] value by position, skipping the character at index
            // 8. Example: yyyyMMddTHHmmssZ has 16 characters, so hours, minutes and seconds are
            // all read and the trailing Z is ignored, with no conversion to UTC; a date-only value
            // of 8 characters gives midnight.
            int year = Convert.ToInt32(line.Substring(0, 4));
            int month = Convert.ToInt32(line.Substring(4, 2));
            int day = Convert.ToInt32(line.Substring(6, 2));
            DateTime dt = new DateTime(year, month, day);
            if (line.Length > 10) dt = dt.AddHours(Convert.ToInt32(line.Substring(9, 2)));
            if (line.Length > 12) dt = dt.AddMinutes(Convert.ToInt32(line.Substring(11, 2)));
            if (line.Length > 14) dt = dt.AddSeconds(Convert.ToInt32(line.Substring(13, 2)));
            return dt;
        }
    }

    public class VLine
    {
        public string Name;
        public string Value;
        public SortedList<string, string> Attrs = new SortedList<string, string>();

        public VLine(string t)
        {
            // The split happens at the first colon only, so a value containing colons stays whole.
            int pos = t.IndexOf(":");
            if (pos == 0)
            {
                // A line starting with a colon becomes a Name with no Value.
                Name = t;
            }
            else if (t.StartsWith("\t") || t.StartsWith(" "))
            {
                // Only the single leading tab or space is removed; Name stays null, which Read
                // uses to recognise a folded line.
                Value = t.Substring(1);
            }
            else if (pos < 0)
            {
                // A line without a colon, an empty one too, is kept whole as Name, with no Value.
                Name = t;
            }
            else
            {
                Name = t.Substring(0, pos);
                Value = t.Substring(pos + 1);
                // Example: DTSTART;TZID=X:value gives Name DTSTART, Attrs[TZID] = X and the text
                // after the colon as Value. A repeated parameter name makes Attrs.Add throw, and
                // text after a second '=' is dropped.
                if (Name.IndexOf(';') > 0)
                {
                    string[] splitter = Name.Split(';');
                    Name = splitter[0];
                    for (int i = 1; i < splitter.Length; i++)
                    {
                        // A bare parameter such as QUOTED-PRINTABLE gets an empty value.
                        string[] aparams = splitter[i].Split('=');
                        Attrs.Add(aparams[0], aparams.Length > 1 ? aparams[1] : "");
                    }
                }
            }
        }

        public bool Eq(string name) => Zeichen.Eq(Name, name);

        public DateTime ToDateTime() => VCalendar.ToDateTime(Value);
    }

    public class VEvent
    {

        public DateTime TimeStamp;
        public string Uid;
        public DateTime Start;
        public DateTime End;
        public string Description;
        public string Summary;
        public string Location;
        public void Read(VCalendar reader)
        {

            // Depth of BEGIN/END blocks inside the event; while it is above zero, lines are
            // skipped, including the BEGIN that opens a block and the END that closes it.
            int nested = 0;
            while (!reader.EndOfStream)
            {
                VLine line = reader.ReadLine();
                // The lines of a nested block such as VALARM belong to it, not to the event.
                if ("BEGIN".Eq(line.Name)) nested++;
                if (nested > 0)
                {
                    if ("END".Eq(line.Name)) nested--;
                    continue;
                }
                // A later line with the same name overwrites the earlier value; properties missing
                // from the event leave DateTime.MinValue or null.
                if (Zeichen.Eq(line.Name, "DTSTAMP")) TimeStamp = line.ToDateTime();
                if ("UID".Eq(line.Name))
                {
                    Uid = line.Value;
                }
                if ("DTSTART".Eq(line.Name))
                {
                    Start = line.ToDateTime();
                }
                if ("DTEND".Eq(line.Name))
                {
                    End = line.ToDateTime();
                }
                if ("DESCRIPTION".Eq(line.Name))
                {
                    Description = line.Value;
                }
                if (String.IsNullOrWhiteSpace(line.Name))
                {
                    Description += line.Value;
                }
                if ("SUMMARY".Eq(line.Name))
                {
                    Summary = line.Value;
                }
                if ("LOCATION".Eq(line.Name))
                {
                    Location = line.Value;
                }
                // Returns at END:VEVENT; if the lines run out first, the event keeps what was read
                // so far.
                if ("END".Eq(line.Name) && "VEVENT".Eq(line.Value)) return;
            }
        }

    }

}
