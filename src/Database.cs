namespace Vector.CANoe.NodeLayer.Configuration
{
  using System;
  using System.Collections.Generic;
  using Vector.CANalyzer.Database;
  using Vector.CANalyzer.DatabaseUtils;
  using Vector.COMdbLib;
  using omdbNetwork = Vector.COMdbLib.INetwork;

  public class Database : IDisposable
  {
    /// <summary>
    /// Signature definition.
    /// </summary>
    /// <param name="oDatabase">Database instance.</param>
    public delegate void DatabaseChangedHandler(Database oDatabase);

    /// <summary>
    /// Occurs after the database was changed.
    /// </summary>
    public event DatabaseChangedHandler DatabaseChanged
    {
      add
      {
        lock (mDatabaseChangedLock)
        {
          // The wrapped database is subscribed only when the first handler arrives, and it is
          // unsubscribed after the last one leaves.
          if (this.mDatabaseChanged == null)
          {
            this.moDatabase.DatabaseChanged += this.RaiseDatabaseChanged;
          }
          this.mDatabaseChanged += value;
        }
      }
      remove
      {
        lock (mDatabaseChangedLock)
        {
          this.mDatabaseChanged -= value;
          if (this.mDatabaseChanged == null)
          {
            this.moDatabase.DatabaseChanged -= this.RaiseDatabaseChanged;
          }
        }
      }
    }

    private void RaiseDatabaseChanged()
    {
      // Copied to a local so an unsubscribe between the check and the call cannot cause a null
      // call.
      DatabaseChangedHandler handler = this.mDatabaseChanged;
      if (handler != null)
      {
        handler(this);
      }
    }

    /// <summary>
    /// Occurs after the database was changed.
    /// </summary>
    private event DatabaseChangedHandler mDatabaseChanged;

    private object mDatabaseChangedLock = new object();

    /// <summary>
    /// The set of active databases in CANoe or CANalyzer.
    /// </summary>
    public IDatabaseSet Databases
    {
      // Reading any of these properties creates the DBLibManager and registers it with the wrapped
      // database if it does not exist yet.
      get
      {
        return DBLibManager.Databases;
      }
    }

    /// <summary>
    /// The set of all networks which are defined in the databases.
    /// </summary>
    public IDBNetworkSet Networks
    {
      get
      {
        return DBLibManager.Networks;
      }
    }

    /// <summary>
    /// Return a nodes collection containing all ECUs/nodes in the database
    /// combined. Duplicates are removed from the collection of ECUs.
    /// </summary>
    public IEnumerable<INode> Nodes
    {
      get
      {
        return DBLibManager.Nodes;
      }
    }

    /// <summary>
    /// Return a FramesOrPDUs collection containing all Frames and PDUs of all databases.
    /// </summary>
    public IEnumerable<IFrameOrPDU> FrameOrPDUs
    {
      get
      {
        return DBLibManager.FrameOrPDUs;
      }
    }

    /// <summary>
    /// The set of all environment variables defined in the active CAN databases.
    /// </summary>
    public IEnvVarSet EnvVars
    {
      get
      {
        return DBLibManager.EnvVars;
      }
    }

    /// <summary>
    /// Return the attribute definitions from the databases. Duplicates are removed.
    /// </summary>
    public IEnumerable<IAttributeDefinition> AttributeDefinitions
    {
      get
      {
        return DBLibManager.AttributeDefinitions;
      }
    }

    internal Database(IDatabase oDatabase)
    {
      moDatabase = oDatabase;
    }

    /// <summary>
    /// Releases all resources used by this Database object.
    /// </summary>
    public virtual void Dispose()
    {
      // It is unregistered before being disposed so the wrapped database never holds a disposed
      // manager. Calling Dispose twice is a no-op, and a later property read creates a new
      // manager.
      if (moDBLibManager != null)
      {
        moDatabase.RemoveDBLibManager(moDBLibManager);
        moDBLibManager.Dispose();
        moDBLibManager = null;
      }
    }

    internal DBLibManager DBLibManager
    {
      get
      {
        // Created lazily, so instances whose database data is never read register nothing with the
        // wrapped database.
        if (moDBLibManager == null)
        {
          moDBLibManager = new DBLibManager(moDatabase);
          moDatabase.AddDBLibManager(moDBLibManager);
        }
        return moDBLibManager;
      }
    }

    private DBLibManager moDBLibManager;
    private IDatabase moDatabase;
  }
}
