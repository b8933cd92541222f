/*
 * Provides string helpers that mostly compare case-insensitively under the current culture and
 * treat null input without throwing where they check for it. It also handles comma-separated
 * lists, parses booleans leniently, and encodes a Guid as a 22-character text safe for URLs.
 */
using System;

namespace Zalvalin.Basics
{
    public static class Zeichen
    {
        static public string LF = "\n";
        static public string CR = "\r";
        static public string CrLf = "\r\n";

        /// <summary>
        /// String.Compare treats two nulls as equal and null as different from "", so Eq(null,
        /// null) is true and Eq(null, "") is false. As an extension method it can be called on a
        /// null string.
        /// </summary>
        static public bool Eq(this string t1, string t2)
        {
            return String.Compare(t1, t2, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        static public bool EqNull(this string t1, string t2)
        {
            if (t1 == null && t2 == null) return true;
            return String.Compare(t1, t2, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Ne is the exact negation of Eq, including for null arguments.
        /// </summary>
        static public bool Ne(this string t1, string t2)
        {
            return String.Compare(t1, t2, StringComparison.CurrentCultureIgnoreCase) != 0;
        }

        /// <summary>
        /// Returns -1 if either argument is null. An empty subText matches at position 0.
        /// </summary>
        static public int IndexOf(string text, string subText)
        {
            if (text == null || subText == null)
            {
                return -1;
            }

            return text.IndexOf(subText, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only the casing found at the first match is replaced, everywhere it occurs. Other
        /// casings of subtxt stay unchanged; for example "aXbxb" with "x" -&gt; "_" becomes
        /// "a_bxb". A null or empty subtxt leaves the text unchanged.
        /// </summary>
        static public string Replace(string txt, string subtxt, string reptxt)
        {
            // String.Replace compares ordinally and case-sensitively, which is why only the casing
            // cut out at the first match gets replaced. A null reptxt makes string.Replace delete
            // those occurrences.
            if (txt == null) return txt;
            int pos = IndexOf(txt, subtxt);
            if (pos >= 0 && subtxt.Length > 0)
            {
                string sub = txt.Substring(pos, subtxt.Length);
                txt = txt.Replace(sub, reptxt);
            }
            return txt;
        }

        static public string TrimRight(string txt)
        {
            if (txt == null)
            {
                return null;
            }
            // Only space, tab, CR and LF are stripped, unlike Trim, which removes all Unicode
            // whitespace. A string made only of these characters becomes "", and the original
            // instance is returned when nothing is stripped.
            int pos = txt.Length - 1;
            while (pos >= 0 && (txt[pos] == ' ' || txt[pos] == '\t' || txt[pos] == '\r' || txt[pos] == '\n'))
            {
                --pos;
            }
            if (pos != txt.Length - 1)
            {
                return txt.Substring(0, pos + 1);
            }
            return txt;
        }

        static public string Trim(string txt)
        {
            if (txt == null) return null;
            return txt.Trim();
        }

        /// <summary>
        /// Left("abcdef", 3) gives "abc", and a length beyond the string returns it whole. A
        /// negative length reaches Substring, which throws.
        /// </summary>
        static public string Left(string value, int length)
        {
            if (String.IsNullOrEmpty(value) == false)
            {
                return value.Length < length ? value : value.Substring(0, length);
            }
            else
            {
                return value;
            }
        }

        static public string Right(string value, int length)
        {
            if (String.IsNullOrEmpty(value) == false)
            {
                // Right("abcdef", 2) gives "ef", and a length of 6 or more returns the whole
                // string.
                return value.Length - length < 0 ? value : value.Substring(value.Length - length);
            }
            else
            {
                return value;
            }
        }

        static public string Mid(string value, int start, int length)
        {
            if (String.IsNullOrEmpty(value)) return value;
            // The start is zero-based. Unlike Left and Right, there is no clamping, so a range
            // past the end makes Substring throw ArgumentOutOfRangeException.
            return value.Substring(start, length);
        }

        static public string[] Split(string value, char separator)
        {
            // There is no null check, so a null value throws.
            return value.Split(separator);
        }

        static public string[] Split(string value, string separators)
        {
            // Each character of separators acts as its own separator, so ",;" splits at either a
            // comma or a semicolon.
            return value.Split(separators.ToCharArray());
        }

        static public bool StartsWith(string txt, string with)
        {
            if (txt == null || with == null)
            {
                return false;
            }

            return txt.StartsWith(with, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// In IgnoreWhiteSpaces mode, leading characters accepted by IsSpace are skipped before
        /// comparing. For example, "  abc" with "AB" compares "abc" and returns true. Text without
        /// leading whitespace, or text made only of whitespace, falls through to the plain
        /// comparison of the whole text.
        /// </summary>
        static public bool StartsWith(string text, string with, StartsWithMode mode)
        {
            if (text == null || with == null)
            {
                return false;
            }
            if (mode == StartsWithMode.IgnoreWhiteSpaces)
            {
                //Let's move to the first non-space-char..
                int i = 0;
                while (i < text.Length)
                {
                    if (IsSpace(text[i]))
                    {
                        i += 1;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            break; //Don't do twice when there was no whitespace..
                        }
                        return StartsWith(text.Substring(i), with);
                    }

                }
            }

            return Zeichen.StartsWith(text, with);
        }

        static public bool EndsWith(string text, string with)
        {
            if (text == null || with == null) return false;
            return text.EndsWith(with, StringComparison.CurrentCultureIgnoreCase);
        }

        static public bool IsSpace(char c)
        {
            return (c == ' ' || c == '\t' || c == '\r' || c == '\n');
        }

        static public bool Contains(string text, string subText)
        {
            if (text == null || subText == null) return false;
            return (text.IndexOf(subText, StringComparison.CurrentCultureIgnoreCase)) != -1;
        }

        /// <summary>
        /// Each comma-separated item is compared whole, ignoring case, without trimming. "Ja"
        /// matches in "true,yes,ja,1", but "ja " does not. The check next &gt; 0 only skips an
        /// empty first item, such as the one before a leading comma.
        /// </summary>
        static public bool IsEntry(this string s, string lst)
        {
            if (s == null || lst == null) return false;
            int pos = 0;
            while (pos < lst.Length)
            {
                int next = lst.IndexOf(",", pos);
                if (next < 0) next = lst.Length;
                if (next > 0 && String.Compare(s, lst.Substring(pos, next - pos), StringComparison.CurrentCultureIgnoreCase) == 0) return true;
                pos = next + 1;
            }
            return false;
        }

        /// <summary>
        /// The index is zero-based and the separator may be several characters long.
        /// "a,b,c".Entry(1) gives "b", an index past the last item gives null, and an empty list
        /// gives "" for index 0.
        /// </summary>
        static public string Entry(this string lst, int index, string separator = ",")
        {
            if (lst == null) return null;
            for (int pos = 0, idx = 0; pos < lst.Length; idx++)
            {
                int next = lst.IndexOf(separator, pos);
                if (next < 0) next = lst.Length;
                if (idx == index)
                {
                    return lst.Substring(pos, next - pos);
                }
                pos = next + separator.Length;
            }
            if (index == 0) return "";
            return null;
        }

        static public string AppendEntry(this string list, string entry)
        {
            // No duplicate check is made. A null or empty list yields just the entry.
            if (!String.IsNullOrEmpty(list)) return list + "," + entry;
            return entry;
        }

        static public bool IsMatch(this string s, string pattern)
        {
            // The pattern is a regular expression with no implicit anchors, so it matches anywhere
            // in s unless the pattern itself uses ^ or $.
            return System.Text.RegularExpressions.Regex.IsMatch(s, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        static public int Length(string s)
        {
            return s == null ? 0 : s.Length;
        }

        /// <summary>
        /// Only null or "" count as empty. Any non-string value, such as 0, is never empty.
        /// </summary>
        static public bool IsNullOrEmpty(object value)
        {
            if (value == null || typeof(string).IsInstanceOfType(value))
            {
                return string.IsNullOrEmpty(Convert.ToString(value));
            }
            return false;
        }

        static public bool IsNullOrEmptyTrim(object value)
        {
            // This works like IsNullOrEmpty, except that strings made only of whitespace also
            // count as empty.
            if (value == null || typeof(string).IsInstanceOfType(value))
            {
                return string.IsNullOrWhiteSpace(Convert.ToString(value));
            }
            return false;
        }

        /// <summary>
        /// Parsing tries three steps in order: bool.TryParse, which accepts "True" or "false"; then
        /// any integer, where non-zero means true; then the word list. So "2" gives true, "0" gives
        /// false, "Yes" gives true, and null gives false because IsEntry rejects null.
        /// </summary>
        static public bool ToBoolean(this string s)
        {
            bool value = false;
            if(!bool.TryParse(s, out value))
            {
                int i = 0;
                if (Int32.TryParse(s, out i))
                {
                    return i != 0;
                }
                return s.IsEntry("true,yes,ja,1");
            }
            return value;
        }

        static char[] pairs = new char[] { '/', '_', '+', '-' };// Altered Base64 for URL needs the row '+' and the slash '/' to be replaced

        /// <summary>
        /// The 16 bytes of a Guid give 24 Base64 characters ending in "==". Trimming the padding
        /// leaves 22 characters, and then '/' becomes '_' and '+' becomes '-'.
        /// </summary>
        static public string ToShortGuid(Guid guid)
        {
            string x = Convert.ToBase64String(guid.ToByteArray()).TrimEnd('=');

            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (x.IndexOf(pairs[i]) != -1)
                    x = x.Replace(pairs[i], pairs[i + 1]);
            }
            return x;
        }
        static public string NewShotGuid()
        {
            return ToShortGuid(Guid.NewGuid());
        }
        /// <summary>
        /// The character mapping is reversed and "==" is appended, so the input must be the
        /// 22-character form. Other lengths or characters make FromBase64String or the Guid
        /// constructor throw. Null or empty input returns null.
        /// </summary>
        static public Guid? ToGuid(string shortGuid)
        {
            if(string.IsNullOrEmpty(shortGuid)) return null;
            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (shortGuid.IndexOf(pairs[i + 1]) != -1)
                    shortGuid = shortGuid.Replace(pairs[i + 1], pairs[i]);
            }
            return new Guid(Convert.FromBase64String(shortGuid + "=="));
        }
    }
}
