/*
 * Holds the application settings as an XML-serializable object graph and keeps one shared instance
 * per process. Instanz creates that instance lazily by deserializing the file that ConfigFile
 * locates, and falls back to a default-built Config when no file yields one. ConfigFile takes the
 * path from an explicit assignment, then from command-line switches, and otherwise searches
 * directories around the application base directory. Save writes the object back through
 * XmlUtil.SaveWithXsd, which also writes a schema beside the file. Database connections are held
 * either as one DataConnection or in a list keyed by Number, and GetConnection chooses between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Zalvalin.Basics
{
	public class Config
    {
		/// <summary>
		/// XmlUtil.SaveWithXsd sets this field by name so that it points at the .xsd file it
		/// writes. It then changes the first "xsi_" in the start of the output to "xsi:", so the
		/// saved file carries a real xsi:schemaLocation attribute.
		/// </summary>
		[XmlAttribute(AttributeName = "xsi_schemaLocation")]
		public string xsiSchemaLocation = "http://www.w3.org/2001/XMLSchema dbschema.xsd";
		public SmtpConfig Smtp = new SmtpConfig();
		public ProtocolConfig Protocol = new ProtocolConfig();
		public EmailConfig Emails = new EmailConfig();
		public TimePeriodConfigList TimePeriodList = new TimePeriodConfigList();
		public WebServiceConfig WebService = new WebServiceConfig();
		public Folders Folders = new Folders();
		public WebSettings Settings = new WebSettings();

		/// <summary>
		/// The getter creates an empty list whenever this field is null, so reading ConnectionList
		/// never yields null, even after null has been assigned to it.
		/// </summary>
		private DataConnectionList _ConnectionList = null;
        /// <summary>
        /// This is the single connection that GetConnection returns when the list is empty or when
        /// its own Number matches the requested id.
        /// </summary>
        public DataConnection DataConnection;
        public DataConnectionList ConnectionList
        {
            get
            {
                if(_ConnectionList == null) _ConnectionList = new DataConnectionList();
                return _ConnectionList;
            }
            set
            {
                _ConnectionList = value;
            }
        }

        /// <summary>
        /// Reading ConnectionList creates the list first if needed. DataConnectionList.Add then
        /// replaces any entry that already has the same id.
        /// </summary>
        public DataConnection Add(string connString, string databaseId, DatabaseVendor vendor)
        {
            return ConnectionList.Add(connString, databaseId, vendor);
        }

        /// <summary>
        /// The single DataConnection takes precedence over list entries when its Number equals
        /// databaseId. Otherwise the first list entry with that Number is returned, or null if none
        /// matches. For example, with DataConnection.Number "1" and a list entry numbered "1",
        /// asking for "1" returns DataConnection and never the list entry.
        /// </summary>
        public DataConnection GetConnection(string databaseId)
        {
            // An empty list always yields the single DataConnection, whatever the id.
            if (ConnectionList == null || ConnectionList.Count == 0 || (DataConnection != null && DataConnection.Number == databaseId))
                return this.DataConnection;

            for (int i = 0; i < ConnectionList.Count; i++)
                if (ConnectionList[i].Number == databaseId)
                    return ConnectionList[i];

            return null;
        }

        /// <summary>
        /// Both Load and Instanz assign this field. Locker serializes only the lazy creation inside
        /// Instanz.
        /// </summary>
        static private Config _instanz = null;
        static private object Locker = new object();

		public static Config Load()
		{
			return Load(typeof(Config));
		}

		/// <summary>
		/// The result is cast to Config, so typ must be Config or a type derived from it. When the
		/// file is missing, the current shared instance is returned unchanged, which may be null. A
		/// successful read replaces the shared instance.
		/// </summary>
		public static Config Load(Type typ)
		{
			if (File.Exists(ConfigFile))
			{
				XmlSerializer ser = new XmlSerializer(typ);
				using (XmlTextReader reader = new XmlTextReader(ConfigFile))
				{
					// Clearing the resolver keeps the reader from fetching external resources,
					// such as DTDs, that the file refers to.
					reader.XmlResolver = null;
					 _instanz = (Config)ser.Deserialize(reader);
				}
			}
			return _instanz;
		}

		public void Save()
		{
			// Reading ConfigFile here can trigger the directory search. SaveWithXsd also rewrites
			// xsiSchemaLocation and writes a .xsd file next to the target.
			XmlUtil.SaveWithXsd(this, ConfigFile, null);
		}

		public void Save(string filename)
		{
			XmlUtil.SaveWithXsd(this, filename, null);
		}

		/// <summary>
		/// Once this holds a non-empty path, the getter returns it directly without reading the
		/// command line or searching again.
		/// </summary>
		static string _configFile = null;

		public static string ConfigFile
		{
			get
			{
				if (String.IsNullOrEmpty(_configFile))
				{
					// The value CommandLine.GetArgumentValue yields for the switches -xml, -cfg or
					// -ini is used next, after an explicitly assigned path.
					_configFile = CommandLine.GetArgumentValue("-xml", "-cfg", "-ini");
				}

				if (String.IsNullOrEmpty(_configFile))
				{
                    string baseDir = AppDomain.CurrentDomain.BaseDirectory;
					List<string> paths = new List<string>();
					paths.Add(baseDir);

					// When the base directory contains "TestResults" at any position but the
					// first, the directory three GetDirectoryName steps above it is also probed,
					// together with its parents and bin folders. These candidates are searched
					// before the ordinary ones.
					if (baseDir.IndexOf("TestResults") > 0)
					{
						string debugDir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(baseDir)));
						paths.Add(Path.Combine(debugDir, ".."));
						paths.Add(Path.Combine(debugDir, @"..\.."));
						paths.Add(Path.Combine(debugDir, "bin"));
						paths.Add(Path.Combine(debugDir, @"..\bin"));
						paths.Add(Path.Combine(debugDir, @"..\..\bin"));
					}

					paths.Add(Path.Combine(baseDir, ".."));
					paths.Add(Path.Combine(baseDir, @"..\.."));
					paths.Add(Path.Combine(baseDir, "bin"));
					paths.Add(Path.Combine(baseDir, @"..\bin"));
					paths.Add(Path.Combine(baseDir, @"..\..\bin"));

					// The candidates are already rooted at baseDir, so Path.Combine returns each
					// candidate unchanged. In every directory "evvonor-Test.xml" is preferred over
					// "evvonor.xml", and the first existing file ends the search. If no candidate
					// exists, the field keeps the last "evvonor.xml" path tried, which is cached
					// and returned even though the file is absent.
					foreach(string alternate in paths)
					{
						string path = baseDir;
						if(alternate != "") path = Path.Combine(baseDir, alternate);

						_configFile = Path.Combine(path, "evvonor-Test.xml");
						if (!File.Exists(_configFile))
						{
							_configFile = Path.Combine(path, "evvonor.xml");
						}
						if (File.Exists(_configFile))
						{
							break;
						}
					}
				}
				return _configFile;

			}
			set 
			{ 
				_configFile = value;
			}
		}

        /// <summary>
        /// This uses a double-checked lock. If Load finds no file and returns null, a default
        /// Config is created instead, so this property never returns null.
        /// </summary>
        public static Config Instanz
        {
            get
            {
                if (_instanz == null)
                {
                    lock (Locker)
                    {
                        if (_instanz == null)
                        {
                            _instanz = Load(typeof(Config));
                        }
                        if (_instanz == null)
                        {
                            _instanz = new Config();
                        }
                    }
                }
                return _instanz;
            }
        }

    }

	public class WebSettings
	{
		public string BlankPage = "http://www.blankpage.example";
		public int TenantNumber = 1;
	}

	public class Folders
	{
		public string DocumentsDir = "briefe";
		public string TemplatesDir = "vorlagen";
		public string EmailDir = @"briefe\emails";
		public string AttachmentsDir = @"briefe\attachments";
		public string IconsDir = "icons";
		public string ImagesDir = "images";
		public string UserImagesDir = @"images\user";
		public string HelpDir = "help";
	}

	public class DataConnection
    {
        public string Tenant;
        [XmlAttribute]
        public string Number = "1";
        [XmlAttribute]
        public DatabaseVendor Vendor = DatabaseVendor.SqlServer;
        public string ConnectionString = @"server=.\sqlexpress;Trusted_Connection=True;database=evvonor;MultipleActiveResultSets=true";
        public string Provider = "System.Data.SqlClient";
        public int CommandTimeOut = 600;
        public DataConnection()
        { }
        public DataConnection(string connString)
        {
            this.ConnectionString = connString;
            this.Vendor = DatabaseVendor.SqlServer;
        }
        /// <summary>
        /// A null or empty Tenant accepts every name. Otherwise name must begin with Tenant,
        /// ignoring case. With Tenant "ab", the name "ABxy" passes but "xab" does not, because the
        /// first match lies at position 1.
        /// </summary>
        public bool IsTenant(string name, string schema)
        {
            if (this.Tenant == null || this.Tenant == "") return true;
            return Zeichen.IndexOf(name, this.Tenant) == 0;
        }
    }
    public class DataConnectionList : List<DataConnection>
    {
        /// <summary>
        /// The scan runs from the end and removes at most one entry, the last one whose Number
        /// equals databaseId. The new connection is then appended at the end of the list.
        /// </summary>
        public DataConnection Add(string connString, string databaseId, DatabaseVendor vendor)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (databaseId == this[i].Number)
                {
                    RemoveAt(i);
                    break;
                }
            }
            DataConnection connection = new DataConnection()
            {
                ConnectionString = connString,
                Vendor = vendor,
                Number = databaseId,
            };

            // This call has one argument, so it resolves to List<DataConnection>.Add rather than
            // recursing into this method.
            this.Add(connection);

            return connection;
        }
    }
    public class TimePeriodConfig
    {
        [XmlAttribute]
        public string Name = "timeperiod";
        /// <summary>
        /// Start and End default to the full DateTime range, so a period without these fields
        /// imposes no date limit.
        /// </summary>
        public DateTime Start = DateTime.MinValue;
        public DateTime End = DateTime.MaxValue;
        public int Intervall = 15;
        public DateTime[] FixedTime;
        public int[] MinuteTimes;
        public int[] WeekDay;
        public int[] MonthDay;
        public bool WorkDays = false;
        public int MaxDuration = 10;
    }

    public class TimePeriodConfigList : List<TimePeriodConfig>
    {
    }

    public class SmtpConfig
    {
        public string Server = "www.mailhost.example";
        public int Port = 25;
        public string User = null;
        public string Password = null;
        public bool EnableSsl = false;
    }
    public class ProtocolConfig
    {
        public int RemoveOverflow = 30;
        public bool SendEmails = false;
    }
    public class EmailConfig
    {
        public string Sender = "noreply@mailhost.example";
        public string[] Recipients;
        public string[] BCC;
    }

    public class WebServiceConfig
    {
        [XmlIgnore]
        static public bool IsWebServiceActive = false;
        public string WebServiceUrl = null;
    }
}
