/*
 * Composes and sends one email from the public fields, using SMTP settings from
 * Config.Instanz.Smtp unless they are replaced. Send builds a System.Net.Mail message and an
 * SmtpClient. When the client port is 465 with SSL enabled, it rebuilds the mail as a
 * System.Web.Mail message with CDO configuration fields and sends that through SmtpMail; otherwise
 * the SmtpClient sends the first message.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;
using System.Text;
using System.Web.Mail;

namespace Zalvalin.Basics {
  public class EMailUtil {

    public string From;
    public string Subject;
    public string Body;
    public string HtmlBody;
    /// <summary>
    /// Attachments go by reference into the outgoing message; the port-465 path copies each one's
    /// ContentStream into a temp file instead.
    /// </summary>
    public AttachmentList Attachments = new AttachmentList();
    public string[] MailTo;
    public string[] CC;
    public string[] Bcc;
    public String ConfirmationRecipient;
    public SmtpConfig SmtpServer = Config.Instanz.Smtp;


    public void Send(string subject, string body) {
      Subject = subject;
      Body = body;
      Send();
    }

    public void Send() {
      // At least one recipient is required; blank entries are skipped only when filling the
      // System.Net.Mail To list.
      Ensure.IsFalse(MailTo == null || MailTo.Length == 0, "Keine Empfänger spezifiert, um eine Email zu versenden.");

      System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
      foreach (string recipient in MailTo) {
        string recipientTrim = recipient.Trim();
        if (recipientTrim.Length > 0) {
          message.To.Add(recipientTrim);
        }
      }
      if (Attachments != null) {
        foreach (var att in Attachments) {
          message.Attachments.Add(att);
        }
      }

      if (Bcc != null) {
        foreach (var bcc in Bcc) {
          message.Bcc.Add(bcc);
        }
      }
      if (CC != null) {
        foreach (var cc in CC) {
          message.CC.Add(cc);
        }
      }

      // From must be a valid address; MailAddress throws on null or malformed input.
      MailAddress addr = new MailAddress(From);
      message.From = addr;
      message.Subject = Subject;
      // A non-empty HtmlBody takes precedence and marks the body as HTML; otherwise the plain Body
      // is sent.
      if (!String.IsNullOrEmpty(HtmlBody)) {
        message.Body = HtmlBody;
        message.IsBodyHtml = true;
      }
      else {
        message.Body = Body;
        message.IsBodyHtml = false;
      }

      // Adds a read-receipt request header addressed to ConfirmationRecipient.
      if (!string.IsNullOrEmpty(ConfirmationRecipient)) {
        message.Headers.Add("Disposition-Notification-To", ConfirmationRecipient);
      }

      SmtpClient mailClient = new SmtpClient(SmtpServer.Server);
      // A port of zero or less keeps the SmtpClient default port, and credentials are set only
      // when a user name is configured.
      if (SmtpServer.Port > 0)
        mailClient.Port = SmtpServer.Port;
      if (SmtpServer.EnableSsl)
        mailClient.EnableSsl = SmtpServer.EnableSsl;
      if (!String.IsNullOrEmpty(SmtpServer.User)) {
        var authInfo = new System.Net.NetworkCredential(SmtpServer.User, SmtpServer.Password);
        mailClient.UseDefaultCredentials = false;
        mailClient.Credentials = authInfo;
      }
      message.BodyEncoding = System.Text.Encoding.UTF8;

      // Tested on the client port after configuration, so an unset Port compares against the
      // SmtpClient default.
      if (mailClient.Port == 465 && SmtpServer.EnableSsl) {
        var emailMessage = new System.Web.Mail.MailMessage();
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", mailClient.Host);
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", mailClient.Port.ToString());
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", SmtpServer.User);
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", SmtpServer.Password);
        emailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");

        emailMessage.From = From;
        // Each address is followed by a semicolon, so {a, b} gives "a;b;"; blanks are not filtered
        // here.
        emailMessage.To = "";
        foreach (string recipient in MailTo) {
          emailMessage.To = emailMessage.To + recipient + ";";
        }
        emailMessage.Cc = "";
        if (CC != null) {
          foreach (var cc in CC) {
            emailMessage.Cc = emailMessage.Cc + cc + ";";
          }
        }
        emailMessage.Bcc = "";
        if (Bcc != null) {
          foreach (var bcc in Bcc) {
            emailMessage.Bcc = emailMessage.Bcc + bcc + ";";
          }
        }
        emailMessage.Subject = Subject;
        if (!String.IsNullOrEmpty(HtmlBody)) {
          emailMessage.Body = HtmlBody;
          emailMessage.BodyFormat = MailFormat.Html;
        }
        else {
          emailMessage.Body = Body;
          emailMessage.BodyFormat = MailFormat.Text;
        }
        emailMessage.BodyEncoding = System.Text.Encoding.UTF8;

        // This branch does not reuse the Attachment objects: MailAttachment takes a path, so
        // each content is written under att.Name to a temp folder of its own.
        if (Attachments != null) {
          foreach (var att in Attachments) {
            string file = Path.Combine(FileUtil.GetTempDirectory(false), Guid.NewGuid().ToString("N"), att.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream fs = File.Create(file))
              att.ContentStream.CopyTo(fs);
            FileUtil.TempFiles.Add(file);
            emailMessage.Attachments.Add(new MailAttachment(file));
          }
        }
        // SmtpMail.SmtpServer is static, so this setting is shared by the whole process.
        SmtpMail.SmtpServer = SmtpServer.Server;
        SmtpMail.Send(emailMessage);
      }
      else
        mailClient.Send(message);
      // The client is disposed after either send path.
      mailClient.Dispose();

    }


  }


  /// <summary>
  /// Generic list of System.Net.Mail attachments, used by EMailUtil.Attachments.
  /// </summary>
  public class AttachmentList : List<System.Net.Mail.Attachment> { }


}
