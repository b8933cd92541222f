/*
 * Keeps one process-wide registry of database engines, at most one per vendor, seeded with SQL
 * Server and ODBC. GetEngine looks up a vendor and, on a miss, calls LoadDataEngineAddins. That
 * method searches loaded assemblies, then DbmsAddin.*.dll files, for exported types marked with
 * DataEngineAttribute and registers matching instances. Lookups and additions share one lock
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;


namespace Zalvalin.Basics {
  public class DataEngineList : List<IDataEngine> {

    /// <summary>
    /// Private, so only the Engines getter creates the list; because SQL Server is added first, a
    /// later SQL Server engine is dropped by Add.
    /// </summary>
    private DataEngineList() {
      DataEngine engine = new DataEngine();
      engine.Name = "SQL Server";
      engine.Vendor = DatabaseVendor.SqlServer;
      engine.Driver = typeof(SqlConnection);
      engine.DriverName = typeof(SqlConnection).FullName;
      Add(engine);

      Add(new OdbcDataEngine());
    }


    private static DataEngineList _Engines = null;
    public static DataEngineList Engines {
      get {
        // Under the lock of LoadDataEngineAddins, which adds to the list.
        lock (_Locker) {
          if (_Engines == null) {
            _Engines = new DataEngineList();
          }
        }
        return _Engines;
      }
    }


    /// <summary>
    /// Hides List.Add: an engine whose vendor is already present is silently ignored, so the first
    /// one registered wins.
    /// </summary>
    public void Add(IDataEngine engine) {
      if (!Exists(engine.Vendor)) {
        base.Add(engine);
      }
    }

    public bool Exists(DatabaseVendor vendor) {
      foreach (var e in this)
        if (e.Vendor == vendor) return true;
      return false;
    }


    public static IDataEngine GetEngine(DataConnection conn) {
      return GetEngine(conn.Vendor);
    }


    public static IDataEngine GetEngine(DatabaseVendor vendor) {
      IDataEngine engine = null;

      // At most two passes: the second repeats the search after addins were loaded, and if both
      // miss, null is returned.
      for (int i = 0; engine == null && i < 2; i++) {
        lock (_Locker) {
          foreach (var e in Engines) {
            if (e.Vendor == vendor) {
              engine = e;
              break;
            }
          } // foreach
        }

        if (engine == null && i == 0) {
          LoadDataEngineAddins(vendor);
        } // if
      } // for

      return engine;
    }


    private static object _Locker = new object();

    public static void LoadDataEngineAddins(DatabaseVendor vendor) {
      lock (_Locker) {
        if (Engines.Exists(vendor)) return;

        // Neue Adapter laden. 
        Assembly[] assArray = null;

        // Pass 0 uses assemblies already in the AppDomain; pass 1 loads every matching file from
        // disk, subfolders included.
        for (int j = 0; j < 2; j++) {
          if (j > 0) {
            List<Assembly> assemblies = new List<Assembly>();
            String[] assemblyFileArray = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "DbmsAddin.*.dll", SearchOption.AllDirectories);
            foreach (String f in assemblyFileArray) {
              Assembly ass = Assembly.LoadFile(f);
              assemblies.Add(ass);
            }
            assArray = assemblies.ToArray();
          }
          else {
            assArray = AppDomain.CurrentDomain.GetAssemblies();
          }

          foreach (Assembly ass in assArray) {
            if (ass.IsDynamic) {
              continue;
            }

            String name = Path.GetFileName(ass.Location);
            if (Zeichen.IndexOf(name, "DbmsAddin.") == -1) {
              continue;
            }

            try {
              Type[] types = ass.GetExportedTypes();
              foreach (Type t in types) {
                object[] attrList = t.GetCustomAttributes(typeof(DataEngineAttribute), false);
                if (attrList.Length > 0) {
                  IDataEngine engine = (IDataEngine)Activator.CreateInstance(t);
                  // An engine of vendor All is registered too but does not end the search; only an
                  // exact vendor match returns early.
                  if (engine.Vendor == vendor || engine.Vendor == DatabaseVendor.All)
                    Engines.Add(engine);
                  if (engine.Vendor == vendor) {
                    return;
                  }
                }
              }
            }
            catch (Exception exc) {
              // A failing assembly is reported on the console and skipped, so the remaining ones
              // are still searched.
              Console.WriteLine(exc.ToString());
            }
          }
        } // load

      } // lock 
    }


  }



}
