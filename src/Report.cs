/*
 * Appends lines to a log file, optionally stamped with time and closed with a dot, and can mail
 * single failures, mail the whole file, or rotate and prune old copies. Paths are derived lazily:
 * ReportDirectory finds or creates a reports folder, and FileName caches EvvonorLog.txt inside it
 * on first read, so changing the directory afterwards does not move the file. Write overloads
 * funnel into the three-argument one, which serializes writers of one instance. Instanz holds a
 * shared instance created on first use; mail and retention settings come from Config.Instanz.
 */
namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.IO;
    using System.Text;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Summary Description zu Report
    /// </summary>
    public class Report
    {
        private static Report report = null;

        #region Variables
        private string _file = null;
        private string _directory = null;
        private Boolean _usingTimestamps = true;
        private Boolean _terminateWithDot = true;
        #endregion

        #region Constructors

        /// <summary>
        /// Default-Konstruktor
        /// </summary>
        public Report()
        {
            // Passes the field's initial true, so the default constructor turns timestamps on.
            Init(_usingTimestamps);
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="usingTimestamps">True für Berücksichtigung von Zeitstempeln</param>
        public Report(bool usingTimestamps)
        {
            Init(usingTimestamps);
        }

        #endregion

        #region Methods
        private void Init(bool tm)
        {
            _usingTimestamps = tm;
            // Clearing _file makes FileName recompute from ReportDirectory on its next read.
            _file = null;
        }

        public string FileName
        {
            get
            {
                if (_file == null)
                    _file = Path.Combine(ReportDirectory, "EvvonorLog.txt");
                return _file;
            }
            set
            {
                _file = value;
            }
        }

        public string ReportDirectory
        {
            get
            {
                if (_directory == null)
                {
                    string basis = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new char[] { '\\', '/' });
                    // For a base of C:\Svc\bin\ the trimmed path ends in bin, so C:\Svc is used;
                    // C:\Svc\..\reports wins if it exists, else C:\Svc\reports is created.
                    if (Zeichen.Eq(Path.GetFileName(basis), "bin"))
                        basis = Path.GetDirectoryName(basis);

                    if (Directory.Exists(Path.Combine(basis, "..", "reports")))
                        _directory = Path.Combine(basis, "..", "reports");
                    else
                        _directory = Path.Combine(basis, "reports");

                    if (!Directory.Exists(_directory))
                    {
                        Directory.CreateDirectory(_directory);
                    }
                }
                return _directory;
            }
            set
            {
                _directory = value;
            }
        }

        public Boolean UsingTimeStamps
        {
            get
            {
                return _usingTimestamps;
            }
            set
            {
                _usingTimestamps = value;
            }
        }

        public Boolean TerminateWithDot
        {
            get
            {
                return _terminateWithDot;
            }
            set
            {
                _terminateWithDot = value;
            }
        }

        public void ClearOlderReports()
        {
            // Reading FileName for the lock also fills _file before its direct uses below; the
            // lock is on that string object.
            lock (FileName)
            {
                try
                {
                    // The current file is renamed to name_yyyyMMdd_HHmmssffff plus extension; a
                    // failed move, such as when no current file exists, is ignored and pruning
                    // still runs.
                    string newFileName = Path.Combine(
                        Path.GetDirectoryName(_file),
                        Path.GetFileNameWithoutExtension(_file)
                        + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssffff", CultureInfo.InvariantCulture)
                        + Path.GetExtension(_file)
                    );

                    File.Move(_file, newFileName);
                }
                catch
                {                    
                }

                // The pattern matches every archive of this file name in its folder.
                string[] allFiles = Directory.GetFiles(
                    Path.GetDirectoryName(_file), 
                    Path.GetFileNameWithoutExtension(_file) + "_*" + Path.GetExtension(_file)
                );
                
                foreach (string oldFile in allFiles)
                {
                    FileInfo x = new FileInfo(oldFile);
                    // Archives created more than RemoveOverflow days ago are deleted, e.g. with 7,
                    // anything created over seven days before now.
                    if (x != null && x.CreationTime < DateTime.Now.AddDays(-1 * Config.Instanz.Protocol.RemoveOverflow))
                    {
                        x.Delete();
                    }
                }

            }
        }

        /// <summary>
        /// Protokolliert einen Text.
        /// </summary>
        /// <param name="message">Zu protokollierender Text.</param>
        /// <returns>Protokollierte Statement-Zeichenkette.</returns>
        public string Write(string message)
        {
            return Write(message, ReportLevel.Info);
        }

        /// <summary>
        /// Protokolliert einen Text.
        /// </summary>
        /// <param name="message">Zu protokollierender Text.</param>
        /// <returns>Protokollierte Statement-Zeichenkette.</returns>
        public string Write(string message, ReportLevel level)
        {
            // Mail goes out only for Failure and only when the configuration enables it.
            return Write(message, level,
                Config.Instanz.Protocol.SendEmails && level == ReportLevel.Failure);
        }


        /// <summary>
        /// Protokolliert einen Text.
        /// </summary>
        /// <param name="message">Zu protokollierender Text.</param>
        /// <returns>Protokollierte Statement-Zeichenkette.</returns>
        public string Write(string message, ReportLevel level, bool sendEmail)
        {
            string result = "";

            // The lock serializes writes through this instance; FileShare.ReadWrite lets other
            // handles keep the file open meanwhile.
            lock (this)
            {
                using (TextWriter txtwriter =
                            TextWriter.Synchronized(
                                new StreamWriter(
                                    File.Open(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)
                                )
                ))
                {
                    result = "";

                    if (_usingTimestamps)
                    {
                        // The stamp is day.month.year hours:minutes:seconds.milliseconds followed
                        // by a colon and space.
                        result += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff:") + " ";
                    }

                    result += message;
                    // A missing final dot is added, e.g. "Done" becomes "Done." while "Done."
                    // stays; with timestamps on, an empty message still gets a dot after the
                    // stamp.
                    if (_terminateWithDot && result.Length > 0 && result[result.Length - 1] != '.')
                    {
                        result += ".";
                    }

                    txtwriter.WriteLine(result);
                }
            }

            // Mailing happens outside the lock, to the sender address itself, with the level as
            // subject and the unstamped message as body.
            if (sendEmail)
            {
                EMailUtil mail = new EMailUtil();
                mail.From = Config.Instanz.Emails.Sender;
                mail.MailTo = new string[] { Config.Instanz.Emails.Sender };
                mail.Send(level.ToString(), message);
            }

            return result;
        }


        /// <summary>
        /// Protokolliert ein Exception
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="ex">Exception</param>
        public void Write(string message, Exception ex, ReportLevel level)
        {
            // Going through the level overload means a Failure may also be mailed.
            Write(message + Environment.NewLine
                + ex.ToString() + "---------------------------" + Environment.NewLine
                + ex.StackTrace, level
            );
        }

        /// <summary>
        /// E-Mailt die Report-Datei als Anhang
        /// </summary>
        public void SendReportFile(string subject)
        {
            if (File.Exists(FileName))
            {
                string txt = null;
                // The whole file is read as UTF-8 and sent as the mail body.
                using (StreamReader rd = new StreamReader(FileName, Encoding.UTF8))
                {
                    txt = rd.ReadToEnd();
                }

                if (String.IsNullOrEmpty(subject))
                {
                    subject = Path.GetFileName(FileName);
                }
                EMailUtil mail = new EMailUtil();
                mail.From = Config.Instanz.Emails.Sender;
                mail.MailTo = Config.Instanz.Emails.Recipients;
                mail.Bcc = Config.Instanz.Emails.BCC;
                mail.Send(subject, txt);
            }
        }

        /// <summary>
        /// Löscht die Reportdatei
        /// </summary>
        public void Clean()
        {
            // Reading FileName fills _file before the delete.
            if (File.Exists(FileName))
            {
                File.Delete(_file);
            }
        }

        public static Report Instanz
        {
            get
            {
                // Created with default settings on first read; the setter swaps the shared
                // instance.
                if (report == null) report = new Report();
                return report;
            }
            set
            {
                report = value;
            }
        }
        #endregion
    }
}
