/*
 * Checks the library's helper classes: XML save and load with backup, vCalendar parsing, date,
 * text and number formatting, MD5, command line, reflection, guards, synchronizer, singleton, a
 * COM-style wrapper and service handling. Probe and Andere.Probe exist only as targets for the
 * reflection tests. Marker sits on the Probe class and on its Square method alone, which the
 * attribute test counts on. Tests that parse or format numbers set the thread culture first,
 * because the helpers read it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using Zalvalin.Basics;

/// <summary>
/// Used only on Probe and Probe.Square, so a scan for it finds exactly those two.
/// </summary>
public class MarkerAttribute : Attribute {
}

[Marker]
public class Probe {
  /// <summary>
  /// Fields and properties of several kinds (int, double, enum, DateTime, nullable, string, bool)
  /// give each of SetValue's conversions a target.
  /// </summary>
  public int Zahl;
  public double Wert;
  public ReportLevel Level;
  public DateTime Datum;
  public DateTime? Wann { get; set; }
  public string Text { get; set; }
  public bool An { get; set; }
  public static string Statisch = "statisch";

  public int Twice(int x) { return 2 * x; }
  /// <summary>
  /// Fail and FailStatic throw, so the tests can check that Invoke lets the target's own exception
  /// message through.
  /// </summary>
  public void Fail() { throw new InvalidOperationException("innen"); }
  [Marker]
  public static int Square(int x) { return x * x; }
  public static void FailStatic() { throw new ArgumentException("statisch"); }
}

namespace Andere {
  /// <summary>
  /// Has the same simple name as Probe in another namespace; GetValue still reads its field.
  /// </summary>
  public class Probe {
    public string Name = "andere";
  }
}

public class UtilTests {
  /// <summary>
  /// ThrowsAny also accepts derived exception types, and the message must match exactly.
  /// </summary>
  static void Fails(Action action, string message) {
    Assert.Equal(message, Assert.ThrowsAny<Exception>(action).Message);
  }

  [Fact]
  public void XmlUtilKeepsBackupAndRoundTrips() {
    string file = Path.Combine(TestEnv.NewDir(), "smtp.xml");
    XmlUtil.Save(new SmtpConfig { Server = "eins" }, file);
    // The second Save keeps the earlier file as .bak, which still holds "eins".
    XmlUtil.Save(new SmtpConfig { Server = "zwei" }, file);

    Assert.Equal("eins", ((SmtpConfig)XmlUtil.Load(typeof(SmtpConfig), file + ".bak")).Server);
    using (Stream input = File.OpenRead(file))
      Assert.Equal("zwei", ((SmtpConfig)XmlUtil.Load(typeof(SmtpConfig), input)).Server);
    // A missing file gives null instead of throwing.
    Assert.Null(XmlUtil.Load(typeof(SmtpConfig), file + ".fehlt"));
    // Dump and Restore round-trip an object through an XML string.
    string xml = XmlUtil.Dump(new SmtpConfig { Port = 587 });
    Assert.Equal(587, ((SmtpConfig)XmlUtil.Restore(typeof(SmtpConfig), xml)).Port);
  }

  [Fact]
  public void VCalendarReadsEventsWithFoldedLines() {
    string file = Path.Combine(TestEnv.NewDir(), "termine.vcs");
    // The input holds a property with no value, a DESCRIPTION folded onto a tab-indented line, a
    // value containing a colon, a nested VALARM with its own DESCRIPTION, and properties carrying
    // ;VALUE and ;QUOTED-PRINTABLE parameters.
    File.WriteAllText(file, "BEGIN:VCALENDAR\r\nVERSION:1.0\r\nPRODID:Test\r\nMETHOD:PUBLISH\r\nX-OHNE-WERT\r\n"
      + "BEGIN:VEVENT\r\nUID:1\r\nDTSTART:20261224T180000Z\r\nDTEND:20261224T203000Z\r\nSUMMARY:Bescherung\r\n"
      + "DESCRIPTION:Erst essen,\r\n\t dann Geschenke\r\nLOCATION:Wohnzimmer: oben\r\n"
      + "BEGIN:VALARM\r\nDESCRIPTION:Erinnerung\r\nEND:VALARM\r\nEND:VEVENT\r\n"
      + "BEGIN:VEVENT\r\nDTSTART;VALUE=DATE:20261231\r\nSUMMARY;QUOTED-PRINTABLE:Silvester\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n\r\n");
    var calendar = new VCalendar();
    calendar.Read(file);

    Assert.Equal("1.0", calendar.Version);
    Assert.Equal("Test", calendar.ProdId);
    Assert.Equal("PUBLISH", calendar.Method);
    Assert.Equal(2, calendar.Events.Count);
    VEvent first = calendar.Events[0];
    Assert.Equal("1", first.Uid);
    // DateTime equality compares ticks only, so this shows the UTC 'Z' time keeps its clock value
    // (18:00), not shifted to local time.
    Assert.Equal(new DateTime(2026, 12, 24, 18, 0, 0), first.Start);
    Assert.Equal(new DateTime(2026, 12, 24, 20, 30, 0), first.End);
    Assert.Equal("Bescherung", first.Summary);
    // The fold is undone by dropping the line break and tab but keeping the space after them. The
    // alarm's DESCRIPTION does not replace the event's.
    Assert.Equal("Erst essen, dann Geschenke", first.Description);
    // Only the first colon splits the name from the value.
    Assert.Equal("Wohnzimmer: oben", first.Location);
    Assert.Equal(new DateTime(2026, 12, 31), calendar.Events[1].Start);
    Assert.Equal("Silvester", calendar.Events[1].Summary);
    // Lines keeps every parsed line. Eq matches the name ignoring case, and Attrs holds the
    // ;KEY=VALUE parameters.
    Assert.Equal("DATE", calendar.Lines.Single(l => l.Eq("dtstart") && l.Attrs.Count > 0).Attrs["VALUE"]);
  }

  [Fact]
  public void DateUtilTruncatesComparesAndFormats() {
    var d = new DateTime(2026, 12, 24, 10, 37, 45);
    var de = new CultureInfo("de-DE");
    Assert.Equal(new DateTime(2026, 12, 24, 10, 30, 0), d.Truncate(TimeSpan.FromMinutes(15)));
    Assert.Equal(new DateTime(2026, 12, 24, 10, 37, 0), d.Truncate(TimeSpan.TicksPerMinute));
    Assert.Equal(d, DateUtil.Min(d, d.AddDays(1)));
    Assert.Equal(d.AddDays(1), DateUtil.Max(d.AddDays(1), d));

    // A time of midnight prints the date alone; otherwise the short time is added.
    Assert.Equal("24.12.2026", DateUtil.ToString(d.Date, de));
    Assert.Equal("24.12.2026 10:37", DateUtil.ToString(d, de));
    Assert.Equal("-", DateUtil.ToString(null, de, "g", "-"));
    Assert.Equal("24.12.26", DateUtil.ToShortString(d, de));
    // An end on the same day shows only its time, an end on another day the full date, and an end
    // before the start is left out.
    Assert.Equal("24.12.2026 10:37 bis 11:37", DateUtil.ToIntervall(d, d.AddHours(1), de, "bis"));
    Assert.Equal("24.12.2026 10:37 bis 25.12.2026 10:37", DateUtil.ToIntervall(d, d.AddDays(1), de, "bis"));
    Assert.Equal("24.12.2026 10:37", DateUtil.ToIntervall(d, d.AddHours(-1), de, "bis"));
    // A null start leaves the text empty before the separator.
    Assert.Equal(" bis 24.12.2026", DateUtil.ToIntervall(null, d.Date, de, "bis"));
    Assert.Equal("24.12.2026 10:37 bis 24.12.2027 10:37", DateUtil.ToIntervall(d, d.AddYears(1), de, "bis"));

    Assert.Equal("1:30", DateUtil.ToDuration(1.5m));
    // Decimal hours become h:mm, and from one day up d:h:mm with no padding: 26.25 h is 1 day, 2
    // hours and 15 minutes, so "1:2:15". Zero and null give empty text.
    Assert.Equal("1:2:15", DateUtil.ToDuration(26.25m));
    Assert.Equal("", DateUtil.ToDuration(0m));
    Assert.Equal("", DateUtil.ToDuration(null));
  }

  [Fact]
  public void ZeichenComparesAndCutsText() {
    Assert.True("ABC".Eq("abc"));
    Assert.True(Zeichen.EqNull(null, null));
    Assert.True("abc".Ne("abd"));
    // IndexOf ignores case and returns -1 for null text.
    Assert.Equal(2, Zeichen.IndexOf("abCd", "cD"));
    Assert.Equal(-1, Zeichen.IndexOf(null, "c"));
    // Only the first match, found ignoring case, is replaced: "aXbxb" becomes "a_bxb".
    Assert.Equal("a_bxb", Zeichen.Replace("aXbxb", "x", "_"));
    Assert.True(Zeichen.IsNullOrEmpty(null));
    Assert.True(Zeichen.IsNullOrEmptyTrim(null));
    Assert.Equal(" ab", Zeichen.TrimRight(" ab \t\r\n"));
    Assert.True(Zeichen.Contains("Hallo", "LL"));
    Assert.True(Zeichen.EndsWith("Hallo", "LO"));

    // Left and Right cut to what the text has; Mid does not, and throws when start plus length
    // runs past the end.
    Assert.Equal("abc", Zeichen.Left("abc", 5));
    Assert.Equal("ab", Zeichen.Left("abc", 2));
    Assert.Equal("ef", Zeichen.Right("abcdef", 2));
    Assert.Equal("abc", Zeichen.Right("abc", 5));
    Assert.Equal("bc", Zeichen.Mid("abcdef", 1, 2));
    Assert.Throws<ArgumentOutOfRangeException>(() => Zeichen.Mid("abc", 2, 5));

    // IgnoreWhiteSpaces skips leading spaces and tabs before comparing, and case is ignored.
    // Standard mode fails on leading spaces, and null text is false.
    Assert.True(Zeichen.StartsWith("  \tHallo", "hal", StartsWithMode.IgnoreWhiteSpaces));
    Assert.True(Zeichen.StartsWith("Hallo", "hal", StartsWithMode.IgnoreWhiteSpaces));
    Assert.False(Zeichen.StartsWith("  Hallo", "hal", StartsWithMode.Standard));
    Assert.False(Zeichen.StartsWith(null, "hal", StartsWithMode.IgnoreWhiteSpaces));
  }

  [Fact]
  public void ZeichenListsBooleansAndShortGuids() {
    // Entries are split on commas without trimming (" b" does not match "b") and compared ignoring
    // case. An empty string never counts as an entry.
    Assert.True("B".IsEntry("a,b,c"));
    Assert.False("b".IsEntry("a, b"));
    Assert.False("".IsEntry(",a"));
    Assert.True("b".IsEntry(",a,b"));
    // Entry is zero-based and the separator may be more than one character. An index past the end
    // gives null.
    Assert.Equal("b", "a,b,c".Entry(1));
    Assert.Equal("c", "a;;c".Entry(1, ";;"));
    Assert.Equal("", "".Entry(0));
    Assert.Null("a".Entry(2));
    // AppendEntry adds no separator to an empty list.
    Assert.Equal("a", "".AppendEntry("a"));
    Assert.Equal("a,b", "a".AppendEntry("b"));

    // Besides "True", any non-zero number and "Ja" read as true; "0", "nein" and null read as
    // false.
    Assert.True("True".ToBoolean());
    Assert.True("2".ToBoolean());
    Assert.False("0".ToBoolean());
    Assert.True("Ja".ToBoolean());
    Assert.False("nein".ToBoolean());
    Assert.False(((string)null).ToBoolean());

    var guid = new Guid("fbfffbff-fbff-fbff-fbff-fbfffbfffbff");
    // The short form has 22 characters, contains neither '/' nor '+', and converts back to the
    // same Guid. Empty text gives null.
    string shortGuid = Zeichen.ToShortGuid(guid);
    Assert.Equal(22, shortGuid.Length);
    Assert.DoesNotContain("/", shortGuid);
    Assert.DoesNotContain("+", shortGuid);
    Assert.Equal(guid, Zeichen.ToGuid(shortGuid));
    Assert.Null(Zeichen.ToGuid(""));
  }

  [Fact]
  public void NumbersFormatAndMd5Hashes() {
    // The non-breaking space is replaced so the comparison does not depend on which space the
    // culture puts before the currency sign.
    Assert.Equal("1.234,50 €", NumberUtil.ToLocale(1234.5m).Replace('\u00a0', ' '));
    Assert.Equal("1,234.50", NumberUtil.ToString(1234.5m, CultureInfo.InvariantCulture));
    Assert.Equal("-", NumberUtil.ToString(null, null, "N", "-"));
    // Two lowercase hex digits per byte, with leading zeros kept.
    Assert.Equal("00ff10", NumberUtil.ToHex(new byte[] { 0, 255, 16 }));

    string file = Path.Combine(TestEnv.NewDir(), "abc.txt");
    File.WriteAllText(file, "abc");
    // All four calls give the MD5 digest of "abc": base64 from Encode, hex from text, from bytes
    // and from the file.
    Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", Md5Encoder.Encode("abc"));
    Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Encoder.GetTextCheckSumHexa("abc"));
    Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Encoder.GetCheckSumHex(Encoding.ASCII.GetBytes("abc")));
    Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Encoder.GetCheckSumHexa(file));
  }

  [Fact]
  public void CommandLineGivesTheValueAfterAnArgument() {
    // Uses the test runner's own command line, reading its last two arguments.
    string[] args = Environment.GetCommandLineArgs();
    Assert.Equal("", CommandLine.GetArgumentValue("-gibt-es-nicht"));
    // Names are matched ignoring case, and any of several names may be given; the value after the
    // one found is returned. A missing name gives "".
    Assert.Equal(args[args.Length - 1], CommandLine.GetArgumentValue(args[args.Length - 2].ToUpperInvariant(), "-gibt-es-nicht"));
    Assert.Equal(args[args.Length - 1], CommandLine.GetArgumentValue(args[args.Length - 1]));
  }

  [Fact]
  public void TypeUtilConvertsInvokesAndClones() {
    // Invariant culture makes "1.5" parse as one and a half.
    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    var probe = new Probe();
    // Member names match ignoring case. Strings are converted to int, double, enum (also ignoring
    // case), DateTime and nullable DateTime, an int becomes a string, and an unknown member is
    // skipped without error.
    TypeUtil.SetValue(probe, "zahl", "42");
    TypeUtil.SetValue(probe, "Wert", "1.5");
    TypeUtil.SetValue(probe, "level", "failure");
    TypeUtil.SetValue(probe, "Datum", "2026-12-24");
    TypeUtil.SetValue(probe, "Wann", "2026-12-25");
    TypeUtil.SetValue(probe, "Text", 7);
    TypeUtil.SetValue(probe, "An", "true");
    TypeUtil.SetValue(probe, "Fehlt", 1);

    Assert.Equal(42, probe.Zahl);
    Assert.Equal(1.5, probe.Wert);
    Assert.Equal(ReportLevel.Failure, probe.Level);
    Assert.Equal(new DateTime(2026, 12, 24), probe.Datum);
    Assert.Equal(new DateTime(2026, 12, 25), probe.Wann);
    // An empty string sets a nullable member to null.
    TypeUtil.SetValue(probe, "Wann", "");
    Assert.Null(probe.Wann);
    Assert.Equal("7", probe.Text);
    Assert.True(probe.An);
    Assert.Equal(42, TypeUtil.GetValue(probe, "ZAHL"));
    Assert.Equal("7", TypeUtil.GetValue(probe, "text"));
    Assert.Equal("andere", TypeUtil.GetValue(new Andere.Probe(), "Name"));
    // An unknown member or a null object gives null instead of throwing.
    Assert.Null(TypeUtil.GetValue(probe, "Fehlt"));
    Assert.Null(TypeUtil.GetValue(null, "Zahl"));

    // The clone is a new Probe carrying the field and property values set above.
    var clone = (Probe)TypeUtil.Clone(probe);
    Assert.NotSame(probe, clone);
    Assert.Equal(42, clone.Zahl);
    Assert.Equal("7", clone.Text);
    Assert.Equal(ReportLevel.Failure, clone.Level);

    Assert.Equal(42, TypeUtil.Invoke(probe, "Twice", 21));
    // The target's own exception message comes through, both here and for InvokeStatic.
    Fails(() => TypeUtil.Invoke(probe, "Fail"), "innen");
    Assert.Equal(9, TypeUtil.InvokeStatic(typeof(Probe), "Square", 3));
    Fails(() => TypeUtil.InvokeStatic(typeof(Probe), "FailStatic"), "statisch");
    Assert.Equal("statisch", TypeUtil.GetStaticValue(typeof(Probe), "Statisch"));
    // Type lookup by name ignores case.
    Assert.Same(typeof(Probe), TypeUtil.GetType(typeof(Probe).Assembly, "PROBE"));
    Assert.Null(TypeUtil.GetType(typeof(Probe).Assembly, "Fehlt"));
  }

  [Fact]
  public void AttributeUtilFindsMarkedTypesAndMethods() {
    // The scan finds only types and methods that carry the attribute. Giving the attribute type
    // twice still yields Square once.
    Assert.Equal(new[] { typeof(Probe) }, AttributeUtil.GetAttributedTypeList(typeof(MarkerAttribute)));
    Assert.Equal(new[] { "Square" }, AttributeUtil.GetAttributedMethodList(typeof(MarkerAttribute)).Select(m => m.Name));
    Assert.Equal(new[] { "Square" }, AttributeUtil.GetAttributedMethodList(typeof(MarkerAttribute), typeof(MarkerAttribute)).Select(m => m.Name));
  }

  [Fact]
  public void FileUtilHandlesTempFilesAndOverwrites() {
    // GetTempFile creates the file at once; DeleteTempFiles removes the files it handed out.
    string temp = FileUtil.GetTempFile("zb");
    Assert.True(File.Exists(temp));
    FileUtil.DeleteTempFiles();
    Assert.False(File.Exists(temp));

    string file = Path.Combine(TestEnv.NewDir(), "daten.bin");
    byte[] content = { 1, 2, 3, 4 };
    // Compare returns true when the file differs from the first n bytes, a missing file included.
    // Overwrite writes those n bytes only when they differ and reports whether it wrote, so the
    // same call a second time gives false.
    Assert.True(FileUtil.Compare(file, content, 3));
    Assert.True(FileUtil.Overwrite(file, content, 3));
    Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
    Assert.False(FileUtil.Compare(file, content, 3));
    Assert.False(FileUtil.Overwrite(file, content, 3));
    Assert.True(FileUtil.Compare(file, new byte[] { 1, 2, 4 }, 3));
    Assert.True(FileUtil.Compare(file, content, 4));
    // The base is taken as a directory: "/tmp/a" with "../b.txt" resolves to "/tmp/b.txt".
    Assert.Equal(Path.GetFullPath("/tmp/b.txt"), FileUtil.BuildFullPath("/tmp/a", "../b.txt"));
  }

  [Fact]
  public void EnsurePassesOrThrowsItsMessage() {
    // Each guard returns true when it passes. On failure it throws with the given message,
    // formatted with any extra arguments, or a default message when none is given.
    Assert.True(Ensure.IsTrue(true));
    Assert.True(Ensure.IsFalse(false));
    Assert.True(Ensure.IsNotNull(1, "m"));
    Assert.True(Ensure.IsNull(null));
    Assert.True(Ensure.IsNotEmpty("x", "leer"));
    Assert.True(Ensure.AreEqual(null, null));
    Assert.True(Ensure.AreEqual(1, 1));
    Fails(() => Ensure.IsTrue(false), "condition does not match");
    Fails(() => Ensure.IsTrue(false, "Wert {0} falsch", 7), "Wert 7 falsch");
    Fails(() => Ensure.IsFalse(true, "wahr"), "wahr");
    Fails(() => Ensure.IsNotNull(null, "null"), "null");
    Fails(() => Ensure.IsNull(1, "nicht null"), "nicht null");
    Fails(() => Ensure.IsNotEmpty("", "{0} leer", "Name"), "Name leer");
    Fails(() => Ensure.AreEqual(null, 1, "ungleich"), "ungleich");
    Fails(() => Ensure.AreEqual(1, 2, "ungleich"), "ungleich");
    // The generic overloads throw the exception type named in the call.
    Assert.Equal("arg 1", Assert.Throws<ArgumentException>(() => Ensure.IsTrue<ArgumentException>(false, "arg {0}", 1)).Message);
    Assert.Throws<InvalidOperationException>(() => Ensure.IsFalse<InvalidOperationException>(true, "x"));
    Assert.True(Ensure.IsFalse<InvalidOperationException>(false, "x"));
  }

  [Fact]
  public void SynchronizerRefusesNestingAndSingletonKeepsOneInstance() {
    var sync = new BasicSynchronizer();
    bool nested = true;
    Assert.True(sync.TryExecute(() => nested = sync.TryExecute(() => { })));
    Assert.False(nested);
    int runs = 0;
    sync.Execute(() => sync.Execute(() => runs++));
    Assert.Equal(1, runs);
    // The action's exception passes through, and the synchronizer is free again afterwards.
    Assert.Throws<InvalidOperationException>(() => sync.TryExecute(() => { throw new InvalidOperationException(); }));
    Assert.False(sync.IsBusy());
    // Leave on a free synchronizer gives 0, and Enter counts up to 1 and marks it busy.
    Assert.Equal(0, sync.Leave());
    Assert.Equal(1, sync.Enter());
    Assert.True(sync.IsBusy());

    var single = new Singleton<List<int>>();
    // Singleton converts implicitly to its single instance.
    List<int> list = single;
    Assert.Same(single.Instanz, list);
  }

  [Fact]
  public void ComObjectWrapsAPlainObject() {
    var gadget = new Probe();
    // The wrapper also works on a plain .NET object, reading and setting its properties by name.
    using (var com = new CComObject(gadget)) {
      com.SetProp("Text", "Hallo");
      com.SetProp("An", true);
      Assert.Equal("Hallo", com.GetProp("Text"));
      Assert.Equal("Hallo", com.GetString("Text"));
      Assert.True(com.GetBool("An"));
      Assert.Equal(1, com.GetInt("An"));
      // GetString on a bool property gives null, while GetInt gives 1 for true.
      Assert.Null(com.GetString("An"));
      com.SetProp("Wann", new DateTime(2026, 12, 24));
      Assert.Equal(new DateTime(2026, 12, 24), com.GetDate("Wann"));
      Assert.Equal(42, com.Invoke("Twice", 21));
      Assert.Same(gadget, com.ComObject);
      Assert.True(com.Succeeded);
      // Dispose clears Succeeded, and the using block disposes a second time without error.
      com.Dispose();
      Assert.False(com.Succeeded);
    }
  }

  [Fact]
  public void ServicesWithoutServiceManager() {
    TextWriter console = Console.Out;
    var output = new StringWriter();
    // Console output is captured to read the help text and restored in finally.
    Console.SetOut(output);
    try {
      // "-?" prints the usage and returns true; an unknown switch returns false.
      Assert.True(IntegratedServiceInstaller.InstallUninstall("ZbDienst", "Anzeige", "Beschreibung", new[] { "-?" }));
      Assert.False(IntegratedServiceInstaller.InstallUninstall("ZbDienst", "Anzeige", "Beschreibung", new[] { "-unbekannt" }));
    }
    finally {
      Console.SetOut(console);
    }
    Assert.Contains("ZbDienst - ", output.ToString());
    Assert.Contains(" -install    - Installiert das Programm als Windows-Dienst", output.ToString());

    // For a service that does not exist, every query gives false or null instead of throwing.
    Assert.False(ServiceProvider.IsRunning("ZbDienst"));
    Assert.Null(ServiceProvider.GetService("ZbDienst"));
    Assert.False(ServiceProvider.ServiceExists("ZbDienst"));
    Assert.False(ServiceProvider.StartService("ZbDienst"));
    Assert.False(ServiceProvider.StopService("ZbDienst"));
  }
}
