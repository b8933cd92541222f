/*
 * Sends mail through EMailUtil and Report to a real local SMTP server started by MailServer, then
 * reads the stored messages back and checks headers, recipients, bodies and attachments.
 * MailServer rewrites Config.Instanz.Smtp when it starts, so each mail test creates it before
 * changing SMTP settings or sending. Report tests write into fresh temporary directories and check
 * the log line format, the moving aside of old files and the cleanup. The mailing test turns
 * Config's SendEmails on only inside try/finally, so later tests run with it off.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Zalvalin.Basics;

public class MailReportTests {
  [Fact]
  public void MailDeliversTextHtmlCopiesAndAttachment() {
    using (var smtp = new MailServer()) {
      // The blank entry in MailTo is skipped: the To header holds a single address and ends right
      // after it.
      var mail = new EMailUtil { From = "a@example.org", MailTo = new[] { "b@example.org", " " }, CC = new[] { "c@example.org" }, Bcc = new[] { "d@example.org" } };
      mail.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("Inhalt")), "anhang.txt"));
      // The non-ASCII body survives because MailServer.Messages decodes base64 parts before the
      // asserts search them.
      mail.Send("Text", "Grüße");
      // With HtmlBody set, the mail goes out as text/html and the plain body argument is not sent
      // at all.
      new EMailUtil { From = "a@example.org", MailTo = new[] { "b@example.org" }, HtmlBody = "<b>fett</b>" }.Send("Html", "ignored");

      string text = smtp.Single("Subject: Text");
      Assert.Contains("From: a@example.org", text);
      Assert.Contains("To: b@example.org\n", text);
      Assert.Contains("Cc: c@example.org", text);
      // X-RcptTo is added by the Mailbox handler and lists the envelope recipients, so it shows
      // that To, Cc and Bcc all got the mail.
      Assert.Contains("X-RcptTo: b@example.org, c@example.org, d@example.org", text);
      Assert.Contains("Grüße", text);
      Assert.Contains("filename=anhang.txt", text);
      Assert.Contains("Inhalt", text);
      string html = smtp.Single("Subject: Html");
      Assert.Contains("Content-Type: text/html", html);
      Assert.Contains("<b>fett</b>", html);
      Assert.DoesNotContain("ignored", html);
    }
  }

  [Fact]
  public void MailWithoutRecipientsThrows() {
    // An empty MailTo is refused before any connection, with a message starting "Keine Empfänger".
    var ex = Assert.Throws<Exception>(() => new EMailUtil { From = "a@example.org", MailTo = new string[0] }.Send("x", "y"));
    Assert.StartsWith("Keine Empfänger", ex.Message);
  }

  [Fact]
  public void MailOnPort465WithSslGoesThroughSystemWebMail() {
    using (var smtp = new MailServer(465)) {
      // Set after MailServer starts, because its constructor replaces Config.Instanz.Smtp with a
      // fresh SmtpConfig.
      Config.Instanz.Smtp.EnableSsl = true;
      Config.Instanz.Smtp.User = "user";
      Config.Instanz.Smtp.Password = "secret";
      var sender = new EMailUtil { From = "a@example.org", MailTo = new[] { "b@example.org" }, CC = new[] { "c@example.org" } };
      sender.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("Inhalt 465")), "anhang.txt"));
      sender.Send("Ssl", "Body 465");

      string mail = smtp.Single("Subject: Ssl");
      Assert.Contains("X-RcptTo: b@example.org, c@example.org", mail);
      Assert.Contains("Body 465", mail);
      Assert.Contains("filename=\"anhang.txt\"", mail);
      Assert.Contains("Inhalt 465", mail);
    }
  }

  [Fact]
  public void ReportWritesLinesMovesAsideAndCleans() {
    var report = new Report { ReportDirectory = TestEnv.NewDir() };
    // Write returns the line it wrote: a time stamp down to milliseconds, a colon, the text, and a
    // full stop added at the end.
    string line = report.Write("Hallo");
    // An exception is written on the next line as its type name and message.
    report.Write("Fehler", new InvalidOperationException("kaputt"), ReportLevel.Warning);

    Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d{3}: Hallo\.$", line);
    string text = File.ReadAllText(report.FileName);
    Assert.StartsWith(line + Environment.NewLine, text);
    Assert.Contains("Fehler" + Environment.NewLine + "System.InvalidOperationException: kaputt", text);
    // Report(false) returns the text alone: no time stamp, and no second full stop after one that
    // is already there.
    Assert.Equal("Ende.", new Report(false) { FileName = Path.Combine(report.ReportDirectory, "ohne.txt") }.Write("Ende."));

    // ClearOlderReports moves the current file to an EvvonorLog_*.txt name with its content
    // unchanged, leaving the report's own file name free.
    report.ClearOlderReports();
    Assert.False(File.Exists(report.FileName));
    string moved = Assert.Single(Directory.GetFiles(report.ReportDirectory, "EvvonorLog_*.txt"));
    Assert.Equal(text, File.ReadAllText(moved));
    report.Write("neu");
    // Clean deletes the report's current file.
    report.Clean();
    Assert.False(File.Exists(report.FileName));
  }

  [Fact]
  public void ReportMailsFailuresAndTheReportFile() {
    using (var smtp = new MailServer()) {
      Config.Instanz.Emails.Sender = "log@example.org";
      Config.Instanz.Emails.Recipients = new[] { "chef@example.org" };
      Config.Instanz.Emails.BCC = new[] { "audit@example.org" };
      Config.Instanz.Protocol.SendEmails = true;
      try {
        // Replaces the static report, so this test's lines go to its own directory.
        Report.Instanz = new Report { ReportDirectory = TestEnv.NewDir() };
        Report.Instanz.Write("Nur Info");
        // A Failure entry is mailed at once, with subject "Failure", to the sender address alone.
        // The Info line before it sends nothing, so there are 2 messages in all.
        Report.Instanz.Write("Absturz", ReportLevel.Failure);
        // Mails the whole log file to the recipients plus BCC, with the file name as subject.
        Report.Instanz.SendReportFile(null);
      }
      finally {
        Config.Instanz.Protocol.SendEmails = false;
      }

      Assert.Equal(2, smtp.Messages().Length);
      string failure = smtp.Single("Subject: Failure");
      Assert.Contains("From: log@example.org", failure);
      Assert.Contains("X-RcptTo: log@example.org\n", failure);
      Assert.Contains("Absturz", failure);
      string file = smtp.Single("Subject: EvvonorLog.txt");
      Assert.Contains("From: log@example.org", file);
      Assert.Contains("X-RcptTo: chef@example.org, audit@example.org\n", file);
      Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3}: Nur Info\.", file);
    }
  }
}
