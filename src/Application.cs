/*
 * Loads and unloads node layer configurations and gives them shared access to the wrapped
 * database, system variables, file services, write window, used files and application version.
 * LoadNodeLayer loads an assembly and takes the first exported type implementing IConfiguration.
 * It checks that type's RequiredVersionAttribute, instantiates it, wraps it in a NodeLayer named
 * by a key derived from the file path, and calls Initialize. UnloadNodeLayer rebuilds the same
 * key, calls Finalize and removes the node layer. DatabaseChanged and DatabaseChangedPost share
 * one subscription to the wrapped database, held while either event has handlers.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Collections.Generic;
  using Vector.CANalyzer.Database;
  using Vector.CANalyzer.DatabaseUtils;
  using Vector.CANoe.SystemVariables;


  /// <summary>
  /// This represents the node layer configuration.
  /// </summary>
  public class Application : IDisposable
  {
    /// <summary>
    /// Signature definition.
    /// </summary>
    /// <param name="oApplication">Application instance.</param>
    /// <param name="oDatabase">Database instance.</param>
    public delegate void DatabaseChangedHandler(Application oApplication, Database oDatabase);

    /// <summary>
    /// Occurs after the database was changed.
    /// </summary>
    public event DatabaseChangedHandler DatabaseChanged
    {
      // The attach check runs inside the lock before the handler is stored, so only the first
      // subscriber of either event creates the subscription to the wrapped database.
      add
      {
        lock (mDatabaseChangedLock)
        {
          CheckDatabaseChangedHandler(true);
          this.mDatabaseChanged += value;
        }
      }
      remove
      {
        // Removing first and checking afterwards drops the database subscription only once neither
        // this event nor DatabaseChangedPost has handlers left.
        lock (mDatabaseChangedLock)
        {
          this.mDatabaseChanged -= value;
          CheckDatabaseChangedHandler(false);
        }
      }
    }

    /// <summary>
    /// Occurs after the database was changed in test environment.
    /// </summary>
    internal event DatabaseChangedHandler DatabaseChangedPost
    {
      // Uses the same lock and attach check as DatabaseChanged, so both events ride on one
      // database subscription.
      add
      {
        lock (mDatabaseChangedLock)
        {
          CheckDatabaseChangedHandler(true);
          this.mDatabaseChangedPost += value;
        }
      }
      remove
      {
        lock (mDatabaseChangedLock)
        {
          this.mDatabaseChangedPost -= value;
          CheckDatabaseChangedHandler(false);
        }
      }
    }

    /// <summary>
    /// Callers decide what a both-null result means by when they call this. On add it runs before
    /// the handler is stored, so it marks the first subscriber. On remove it runs after, so it
    /// marks the last one.
    /// </summary>
    private void CheckDatabaseChangedHandler(bool bAttach)
    {
      if ((this.mDatabaseChanged == null) && (this.mDatabaseChangedPost == null))
      {
        if (bAttach)
        {
          this.moDatabase.DatabaseChanged += this.RaiseDatabaseChanged;
        }
        else
        {
          this.moDatabase.DatabaseChanged -= this.RaiseDatabaseChanged;
        }
      }
    }

    /// <summary>
    /// The oDatabase argument is ignored; handlers get the Database property, which is the wrapper
    /// raising the event anyway. Each handler list is copied to a local before the null check, so
    /// an unsubscribe between check and call cannot null it. All DatabaseChanged handlers run
    /// before any DatabaseChangedPost handler.
    /// </summary>
    private void RaiseDatabaseChanged(Database oDatabase)
    {
      {
        DatabaseChangedHandler handler = this.mDatabaseChanged;
        if (handler != null)
        {
          handler(this, this.Database);
        }
      }
      {
        DatabaseChangedHandler handler = this.mDatabaseChangedPost;
        if (handler != null)
        {
          handler(this, this.Database);
        }
      }
    }

    /// <summary>
    /// Occurs after the database was changed.
    /// </summary>
    private event DatabaseChangedHandler mDatabaseChanged;

    /// <summary>
    /// Occurs after the database was changed in test environment.
    /// </summary>
    private event DatabaseChangedHandler mDatabaseChangedPost;

    /// <summary>
    /// Guards both event backing fields and the shared subscription; it is created first in the
    /// constructor because the event accessors lock on it.
    /// </summary>
    private object mDatabaseChangedLock;
    private Database moDatabase;
    private string mConfigurationPath;
    private NodeLayers mNodeLayers;
    private ISystemVariablesManagerWritable moSystemVariablesManagerWriteable;
    private Vector.CANalyzer.IFileChangeManager moFileChangeManager;
    private Vector.CANalyzer.IFileSynchronization moFileSynchronization;
    private Vector.CANalyzer.IWriteWindow moWriteWindow;
    private Vector.CANalyzer.IUsedFiles moUsedFiles;
    private ApplicationVersion mApplicationVersion;

    /// <summary>
    /// The absolute path to the current measurement configuration.
    /// </summary>
    public string ConfigurationPath
    {
      get
      {
        return this.mConfigurationPath;
      }
    }

    /// <summary>
    /// Retrieves the active CAN database file (*.dbf)
    /// </summary>
    public Database Database
    {
      get
      {
        return moDatabase;
      }
    }

    /// <summary>
    /// Retrieves the system variable manager.
    /// </summary>
    public ISystemVariablesManagerWritable SystemVariableManager
    {
      get
      {
        return this.moSystemVariablesManagerWriteable;
      }
    }

    /// <summary>
    /// Retrieves the file change manager.
    /// 
    /// This file change manager is only available in a nodelayer and not in a GUI module.
    /// </summary>
    public Vector.CANalyzer.IFileChangeManager FileChangeManager
    {
      get
      {
        return this.moFileChangeManager;
      }
    }

    /// <summary>
    /// Retrieves the file synchronization.
    /// 
    /// This file synchronization is only available in a nodelayer and not in a GUI module.
    /// </summary>
    public Vector.CANalyzer.IFileSynchronization FileSynchronization
    {
      get
      {
        return this.moFileSynchronization;
      }
    }

    /// <summary>
    /// Retrieves the write window.
    /// 
    /// This write window is only available in a nodelayer and not in a GUI module.
    /// </summary>
    public Vector.CANalyzer.IWriteWindow WriteWindow
    {
      get
      {
        return this.moWriteWindow;
      }
    }

    /// <summary>
    /// Retrieves the used files for the currently loaded configuration for the node layer.
    /// 
    /// This files are only available in a nodelayer and not in a GUI module.
    /// </summary>
    public Vector.CANalyzer.IUsedFiles UsedFiles
    {
      get
      {
        return this.moUsedFiles;
      }
    }

    /// <summary>
    /// Every argument except applicationVersion must be non-null, and the configuration path must
    /// also be non-empty. The IDatabase is wrapped in a new Database that Dispose later releases.
    /// </summary>
    internal Application(
      string oConfigurationPath,
      IDatabase oDatabase,
      ISystemVariablesManagerWritable oSystemVariableManager,
      Vector.CANalyzer.IFileChangeManager oFileChangeManager,
      Vector.CANalyzer.IFileSynchronization oFileSynchronization,
      Vector.CANalyzer.IWriteWindow oWriteWindow,
      Vector.CANalyzer.IUsedFiles oUsedFiles,
      ApplicationVersion applicationVersion)
    {
      this.mDatabaseChangedLock = new object();
      Util.ThrowArgumentNullExceptionIfNull(() => oConfigurationPath);
      Util.ThrowArgumentNullExceptionIfNull(() => oDatabase);
      Util.ThrowArgumentNullExceptionIfNull(() => oSystemVariableManager);
      Util.ThrowArgumentNullExceptionIfNull(() => oFileChangeManager);
      Util.ThrowArgumentNullExceptionIfNull(() => oFileSynchronization);
      Util.ThrowArgumentNullExceptionIfNull(() => oWriteWindow);
      Util.ThrowArgumentNullExceptionIfNull(() => oUsedFiles);

      if (oConfigurationPath == "")
      {
        throw new ArgumentException("Configuration path must not be an empty String", "oConfigurationPath");
      }

      this.moDatabase = new Database(oDatabase);
      this.mNodeLayers = new NodeLayers(this);
      this.mConfigurationPath = oConfigurationPath;
      this.moSystemVariablesManagerWriteable = oSystemVariableManager;
      this.moFileChangeManager = oFileChangeManager;
      this.moFileSynchronization = oFileSynchronization;
      this.moWriteWindow = oWriteWindow;
      this.moUsedFiles = oUsedFiles;
      this.mApplicationVersion = applicationVersion;
    }

    /// <summary>
    /// Releases all resources used by this Application object.
    /// </summary>
    public virtual void Dispose()
    {
      // Only the database wrapper is disposed here; the injected services are left to their
      // owners.
      moDatabase.Dispose();
    }

    internal NodeLayer AddNewNodeLayer(Assembly oAssembly, string oName, IConfiguration oConfiguration, ulong nNodeLayerSystemVariableClientHandle)
    {
      return new NodeLayer(this, oAssembly, oName, oConfiguration, nNodeLayerSystemVariableClientHandle);
    }

    internal NodeLayer LoadNodeLayer(string oFilePath, ulong nNodeLayerSystemVariableClientHandle)
    {
      Assembly assembly = null;
      Type classType = null;
      try
      {
        assembly = Assembly.LoadFile(oFilePath);

        // Only the first exported type implementing IConfiguration is used; the loop breaks there
        // and later types are ignored.
        foreach (Type t in assembly.GetExportedTypes())
        {
          if (t.GetInterface(typeof(IConfiguration).FullName) != null)
          {
            // Only the first RequiredVersionAttribute is checked; a type without one loads
            // regardless of application version.
            object[] reqVersionAttributes = t.GetCustomAttributes(typeof(RequiredVersionAttribute), true);
            if ((reqVersionAttributes != null) && (reqVersionAttributes.Length > 0))
            {
              if (!((RequiredVersionAttribute)reqVersionAttributes[0]).Fits(mApplicationVersion))
              {
                var aVersionAttribute = (RequiredVersionAttribute)reqVersionAttributes[0];
                // Example: a requirement of 12.0 SP3 against application 12.0 SP2 fails Fits, and
                // since SP is 3 the message reads "12.0 SP3 or higher". A requirement with SP 0
                // uses the shorter message without SP.
                if (aVersionAttribute.SP > 0)
                {
                  throw new NodelayerLoadException(
                    String.Format(
                      "Loading of nodelayer configuration {0} failed. It requires the application version {1}.{2} SP{3} or higher.",
                      Path.GetFileName(oFilePath),
                      aVersionAttribute.Major, aVersionAttribute.Minor, aVersionAttribute.SP));
                }

                throw new NodelayerLoadException(
                  String.Format(
                    "Loading of nodelayer configuration {0} failed. It requires the application version {1}.{2} or higher.",
                    Path.GetFileName(oFilePath),
                    aVersionAttribute.Major, aVersionAttribute.Minor));
              }
            }

            classType = t;
            break;
          }
        }
      }
      catch (NodelayerLoadException)
      {
        throw;
      }
      catch (Exception oException)
      {
        throw new NodelayerLoadException(String.Format("Loading of nodelayer configuration {0} failed. Error: {1}", Path.GetFileName(oFilePath), oException.Message), oException);
      }

      // Instance creation and Initialize run outside the try, so exceptions from the
      // configuration's constructor or Initialize are not turned into NodelayerLoadException.
      if (classType != null)
      {
        // The name is the same key UnloadNodeLayer computes from its path, so both calls must get
        // paths that match after upper-casing and trimming the ".CONFIG" suffix.
        NodeLayer oNodeLayer = this.AddNewNodeLayer(assembly, MakeNodeLayerKey(oFilePath), (IConfiguration)assembly.CreateInstance(classType.FullName), nNodeLayerSystemVariableClientHandle);
        oNodeLayer.ConfigurationInterface.Initialize(this, oNodeLayer);
        return oNodeLayer;
      }
      else
      {
        // Reached when the assembly loads but none of its exported types implements
        // IConfiguration.
        throw new NodelayerLoadException(String.Format("Loading of nodelayer configuration {0} failed. No type implements IConfiguration.", Path.GetFileName(oFilePath)));
      }
    }

    /// <summary>
    /// Finalize runs on the configuration while the node layer is still in the collection. The
    /// result is whatever Remove reports.
    /// </summary>
    internal bool UnloadNodeLayer(string oFilePath)
    {
      var nodeLayer = this.NodeLayers[Application.MakeNodeLayerKey(oFilePath)];
      nodeLayer.ConfigurationInterface.Finalize(this, nodeLayer);
      return this.NodeLayers.Remove(nodeLayer);
    }

    /// <summary>
    /// Example: "Gateway.Config.dll" gives "GATEWAY.CONFIG" after dropping the extension and
    /// upper-casing, then "GATEWAY" after the suffix is cut. "Gateway.dll" also gives "GATEWAY", as
    /// do same-named files in other folders, so they share one key.
    /// </summary>
    private static string MakeNodeLayerKey(string oFilePath)
    {
      string sKey = Path.GetFileNameWithoutExtension(oFilePath).ToUpper();
      string suffix = ".CONFIG";
      if (sKey.EndsWith(suffix))
      {
        return sKey.Substring(0, sKey.Length - suffix.Length);
      }
      else
      {
        return sKey;
      }
    }

    internal NodeLayers NodeLayers
    {
      get { return mNodeLayers; }
    }

    internal ReadOnlyNodeLayers ReadOnlyNodeLayers
    {
      get { return mNodeLayers; }
    }
  }
}
