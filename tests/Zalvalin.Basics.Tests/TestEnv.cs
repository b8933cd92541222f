using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Zalvalin.Basics;

// Config, Report, HolidyList and DataEngineList hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestEnv {
  public static string NewDir() {
    string dir = Path.Combine(Path.GetTempPath(), "zb-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }

  /// <summary>
  /// A new SQLite file behind unixODBC's SQLite3 driver, for the ODBC engine.
  /// </summary>
  public static DataConnection NewDatabase() {
    return new DataConnection { Vendor = DatabaseVendor.Odbc, ConnectionString = "Driver=SQLite3;Database=" + Path.Combine(NewDir(), "test.db") };
  }

  /// <summary>
  /// Points Config at a settings file of this test run and at a new database.
  /// </summary>
  public static DataConnection UseDatabase() {
    Config.ConfigFile = Path.Combine(NewDir(), "evvonor.xml");
    return Config.Instanz.DataConnection = NewDatabase();
  }
}

/// <summary>
/// A real SMTP server (python3-aiosmtpd) on 127.0.0.1 that keeps each message in a maildir;
/// Config's Smtp settings point at it while it runs.
/// </summary>
sealed class MailServer : IDisposable {
  readonly string box = Path.Combine(TestEnv.NewDir(), "box");
  readonly Process process;

  public MailServer(int port = 0) {
    if (port == 0) {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
    }
    process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
      String.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox {1}", port, box)) { UseShellExecute = false });
    for (int i = 0; ; i++) {
      try {
        using (new TcpClient("127.0.0.1", port)) break;
      }
      catch (SocketException) {
        if (i > 100) throw;
        Thread.Sleep(100);
      }
    }
    Config.Instanz.Smtp = new SmtpConfig { Server = "127.0.0.1", Port = port };
  }

  /// <summary>
  /// The messages received, base64 parts decoded.
  /// </summary>
  public string[] Messages() {
    string dir = Path.Combine(box, "new");
    if (!Directory.Exists(dir)) return new string[0];
    return Directory.GetFiles(dir).Select(f => Regex.Replace(File.ReadAllText(f),
      @"(?im)^content-transfer-encoding: base64\r?\n(?:[^\r\n]+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)",
      m => m.Value.Substring(0, m.Groups[1].Index - m.Index) + Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)))).ToArray();
  }

  public string Single(string text) {
    return Assert.Single(Messages(), m => m.Contains(text));
  }

  public void Dispose() {
    process.Kill();
    process.WaitForExit();
  }
}
