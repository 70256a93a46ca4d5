using System;
using System.Collections.Generic;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;

namespace Vector.CANoe.NodeLayer.Configuration
{
  /// <summary>
  /// Represents a node that is simulated in CANoe.
  /// </summary>
  public class Node : ParameterHolder
  {
    /// <summary>
    /// Denotes a method that is executed when the title has been changed.
    /// </summary>
    /// <param name="oNode">The node that raised the event.</param>
    /// <param name="oOldTitle">The old title.</param>
    /// <param name="oNewTitle">The new title.</param>
    public delegate void TitleChangedHandler(Node oNode, string oOldTitle, string oNewTitle);

    /// <summary>
    /// Occurs when the title has been changed.
    /// </summary>
    public event TitleChangedHandler TitleChanged;

    /// <summary>
    /// Denotes a method that is executed when the database of the node's network has been changed.
    /// </summary>
    /// <param name="oNode">The node that raised the event.</param>
    /// <param name="oDBNode">The database node of the node.</param>
    public delegate void DatabaseChangedHandler(Node oNode, INode oDBNode);

    /// <summary>
    /// Occurs when one of the databases of the network of this node has been changed.
    /// </summary>
    /// <remarks>
    /// Attaching the first handler or detaching the last handler throws an
    /// <see cref="InvalidOperationException"/> when the node is no longer part of a network.
    /// </remarks>
    public event DatabaseChangedHandler DatabaseChanged
    {
      add
      {
        lock (mDatabaseChangedLock)
        {
          // Subscribes to the parent network only for the first handler; that network in turn
          // subscribes to its node layer.
          if (mDatabaseChanged == null)
          {
            if (ParentNetwork == null)
            {
              throw new InvalidOperationException("DatabaseChanged handler must be attached " +
                                                  "before node is removed from network");
            }
            ParentNetwork.DatabaseChanged += RaiseDatabaseChanged;
          }
          mDatabaseChanged += value;
        }
      }
      remove
      {
        lock (mDatabaseChangedLock)
        {
          // The handler is removed even when the check below throws for a node that was already
          // taken off its network.
          mDatabaseChanged -= value;
          if (mDatabaseChanged == null)
          {
            if (ParentNetwork == null)
            {
              throw new InvalidOperationException("DatabaseChanged handler must be detached " +
                                                  "before node is removed from network");
            }
            ParentNetwork.DatabaseChanged -= RaiseDatabaseChanged;
          }
        }
      }
    }

    private void RaiseDatabaseChanged(Network oNetwork, IEnumerable<IDBNetwork> oDatabases)
    {
      DatabaseChangedHandler oHandler = mDatabaseChanged;
      if (oHandler != null)
      {
        // Subscribers get the node's own database entry, which may be null if no match is found.
        oHandler(this, DBNode);
      }
    }

    private event DatabaseChangedHandler mDatabaseChanged;
    private object mDatabaseChangedLock = new object();
    
    /// <summary>
    /// The name of the node.
    /// </summary>
    public new string Name
    {
      get
      {
        return base.Name;
      }
    }

    /// <summary>
    /// The name to display on the GUI. This is the name of the database node if there is one,
    /// otherwise the title.
    /// </summary>
    public string DisplayName
    {
      get
      {
        if (DBNode != null)
        {
          return DBNode.Name;
        }
        return Title;
      }
    }

    /// <summary>
    /// The qualified name of the node, consisting of the network name and
    /// the display name separated by double colon (::).
    /// </summary>
    public string QualifiedDisplayName
    {
      get
      {
        // ParentNetwork must be set; a node removed from its network throws here.
        return ParentNetwork.Name + "::" + DisplayName;
      }
    }

    private string moTitle;
    /// <summary>
    /// The title to display on the GUI.
    /// </summary>
    public string Title
    {
      get
      {
        return moTitle;
      }
      internal set
      {
        // The old title is passed to TitleChanged subscribers.
        string oOldTitle = Title;
        moTitle = value;
        RaiseTitleChanged(oOldTitle);
      }
    }

    /// <summary>
    /// Gets the namespace of this node.
    /// </summary>
    public override Namespace Namespace
    {
      get
      {
        Namespace oResult = base.Namespace;
        // Slot 0 distinguishes node namespaces from network namespaces.
        oResult[0] = Namespace.NodeRoot;
        return oResult;
      }
    }

    /// <summary>
    /// The node's database name, i.e. network or ECU in the DB connected to the network of the node.
    /// </summary>
    /// <seealso cref="Network"/>
    /// <remarks>
    /// Format means a string in the format "$DBname$::$NodeName$", where:
    /// - $DBname is the network name in the database description.
    /// - $NodeName is the name of the network or ECU the node is linked to.
    /// </remarks>
    public string DBNodeName
    {
      get
      {
        // The parts are joined again with "::", so "DB::ECU" round-trips unchanged, while
        // "DB::::ECU" becomes "DB::ECU".
        return String.Join("::", moDBNodeName);
      }
      internal set
      {
        // Null is treated as empty, which splits to zero parts and leaves DBNode unresolvable.
        value = value ?? "";
        moDBNodeName = value.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
        // The cached database node is cleared so that the next read of DBNode resolves it from the
        // new name.
        moDBNode = null;
      }
    }

    private string[] moDBNodeName = new string[] { "" };

    /// <summary>
    /// The node in DB with the same name as DBName parameter of the node.
    /// </summary>
    public INode DBNode
    {
      get
      {
        // A lookup happens only for exactly two parts, network then node; any other count leaves
        // DBNode null unless set directly.
        if (moDBNode == null && moDBNodeName.Length == 2 &&
            ParentNetwork != null && ParentNetwork.ParentNodeLayer != null &&
            ParentNetwork.ParentNodeLayer.ParentApplication != null)
        {
          foreach (INode oDBNode in ParentNetwork.ParentNodeLayer.ParentApplication.Database.Nodes)
          {
            // The node and network names must both match; for "Body::Door" a node named Door on a
            // database network named Body is taken.
            if (oDBNode.Name == moDBNodeName[1] && ParentNetwork.ParentNodeLayer.ParentApplication.Database.DBLibManager.GetNetworkName(oDBNode.DBNetwork) == moDBNodeName[0])
            {
              // A match is cached; a failed lookup is not, so it is searched again on every read.
              return moDBNode = oDBNode;
            }
          }
        }
        return moDBNode;
      }
      internal set
      {
        moDBNode = value;
      }
    }

    private INode moDBNode;

    /// <summary>
    /// The name of the network in the DB the node belongs to.
    /// </summary>
    public string DBNetworkNameCANoe
    {
      get
      {
        if (DBNode != null)
        {
          return ParentNetwork.ParentNodeLayer.ParentApplication.Database.DBLibManager.GetNetworkName(DBNode.DBNetwork);
        }
        return "";
      }
    }

    private ECU moECU;
    /// <summary>
    /// The CANoe.Ecu object.
    /// </summary>
    public ECU ECU
    {
      get
      {
        return moECU;
      }
      internal set
      {
        moECU = value;
      }
    }

    /// <summary>
    /// The network this node is connected to.
    /// </summary>
    public Network ParentNetwork
    {
      get
      {
        return ParentParameterHolder as Network;
      }
    }

    /// <summary>
    /// The manager for all system variables of this Node.
    /// </summary>
    public SystemVariableManager SystemVariableManager
    {
      get
      {
        return moSystemVariableManager;
      }
    }

    /// <summary>
    /// Generates a new node with the given name for the given network and sets the DBName.
    /// </summary>
    /// <param name="oNetwork">The network the node is connected to.</param>
    /// <param name="oName">The node's name.</param>
    /// <param name="oDBName">The DBName of the node.</param>
    internal Node(
        Network oNetwork,
        string oName,
        string oDBName)
      : this(oNetwork, oName, oDBName, null)
    {
    }

    /// <summary>
    /// Generates a new node with the given name and display name for the given
    /// network and sets the DBName.
    /// </summary>
    /// <param name="oNetwork">The network the node is connected to.</param>
    /// <param name="oName">The node's name.</param>
    /// <param name="oDBName">The DBName of the node.</param>
    /// <param name="oTitle">The display name of the node.</param>
    internal Node(
        Network oNetwork,
        string oName,
        string oDBName,
        string oTitle)
      : base(oName, null)
    {
      Util.ThrowArgumentNullExceptionIfNull(oNetwork, "oNetwork");
      Util.ThrowArgumentNullExceptionIfNull(oDBName, "oDBName");

      // An empty or missing title falls back to the node name.
      moTitle = oTitle ?? Name;
      if (moTitle == "")
      {
        moTitle = Name;
      }
      // The name is set through the property so the split is applied; this happens before the node
      // joins its network.
      DBNodeName = oDBName;
      ECU = null;
      // The manager is chained to the network's manager.
      moSystemVariableManager = new SystemVariableManager(oNetwork.SystemVariableManager);
      // Adding to the collection sets ParentNetwork, so any access to the parent must come after
      // this line.
      oNetwork.mNodes.Add(this);
    }

    private void RaiseTitleChanged(string oOldTitle)
    {
      if (TitleChanged != null)
      {
        TitleChanged(this, oOldTitle, Title);
      }
    }

    private SystemVariableManager moSystemVariableManager;
  }
}
