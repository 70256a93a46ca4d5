using System;
using System.Collections.Generic;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.COMdbLib;

namespace Vector.CANoe.NodeLayer.Configuration
{
  /// <summary>
  /// Represents a network for CANoe.PreconfiguredNodeLayer. A network connects multiple nodes
  /// as well as multiple databases.
  /// </summary>
  public class Network : ParameterHolder
  {
    /// <summary>
    /// Denotes a method that is executed when a network is or its database has been changed.
    /// </summary>
    /// <param name="oNetwork">The network that raised the event.</param>
    /// <param name="oDBNetworks">The databases of the network.</param>
    public delegate void DatabaseChangedHandler(Network oNetwork, IEnumerable<IDBNetwork> oDBNetworks);

    /// <summary>
    /// Occurs when one of the databases of this network has been changed.
    /// </summary>
    /// <remarks>
    /// Attaching the first handler or detaching the last handler throws an
    /// <see cref="InvalidOperationException"/> when the network is no longer part of a node layer.
    /// </remarks>
    public event DatabaseChangedHandler DatabaseChanged
    {
      add
      {
        lock (mDatabaseChangedLock)
        {
          // The subscription to the node layer is made only when the first handler arrives, so the
          // layer holds no reference to this network while nobody listens.
          if (mDatabaseChanged == null)
          {
            // A network that has left its node layer cannot subscribe to it, and silently skipping
            // would leave the handler never called.
            if (ParentNodeLayer == null)
            {
              throw new InvalidOperationException("DatabaseChanged handler must be attached " +
                                                  "before network is removed node layer");
            }
            ParentNodeLayer.DatabaseChanged += RaiseDatabaseChanged;
          }
          mDatabaseChanged += value;
        }
      }
      remove
      {
        lock (mDatabaseChangedLock)
        {
          // The handler is removed before the check, so detaching from a network that was already
          // removed still drops it from the local list even though an exception follows.
          mDatabaseChanged -= value;
          // Only the last detach releases the node layer subscription, which mirrors the first
          // attach in the add accessor.
          if (mDatabaseChanged == null)
          {
            if (ParentNodeLayer == null)
            {
              throw new InvalidOperationException("DatabaseChanged handler must be detached " +
                                                  "before network is removed node layer");
            }
            ParentNodeLayer.DatabaseChanged -= RaiseDatabaseChanged;
          }
        }
      }
    }

    private void RaiseDatabaseChanged(NodeLayer oNodeLayer, IEnumerable<IDatabase> oDatabases)
    {
      DatabaseChangedHandler oHandler = mDatabaseChanged;
      if (oHandler != null)
      {
        // The node layer's database list is ignored; subscribers receive the databases filtered to
        // this network's application channel.
        oHandler(this, DBNetworks);
      }
    }

    private event DatabaseChangedHandler mDatabaseChanged;
    private object mDatabaseChangedLock = new object();

    /// <summary>
    /// Denotes a method that is executed when a network has been renamed.
    /// </summary>
    /// <param name="oNetwork">The network that raised the event.</param>
    /// <param name="oOldName">The network's old name.</param>
    /// <param name="oNewName">The network's new name.</param>
    public delegate void NameChangedHandler(Network oNetwork, string oOldName, string oNewName);

    /// <summary>
    /// Occurs when the network has been renamed.
    /// </summary>
    public event NameChangedHandler NameChanged;

    /// <summary>
    /// Exposes a settable property of Name so that the name can be changed internally.
    /// </summary>
    public new string Name
    {
      get
      {
        return base.Name;
      }
      internal set
      {
        // The old name is read before anything changes, because the event reports it and the
        // collection needs it to find the entry.
        string oOldName = Name;
        ReadOnlyNetworks oNetworks = ParentCollection as ReadOnlyNetworks;
        // The collection's key is changed before the base name, so lookups by the old key still
        // succeed; a network outside a collection is only renamed.
        if (oNetworks != null)
        {
          oNetworks.ParentNodeLayer.mNetworks.RenameNetwork(oOldName, value);
        }
        base.Name = value;
        // Subscribers are notified after both the collection key and the name hold the new value.
        RaiseNameChanged(oOldName);
      }
    }

    /// <summary>
    /// Gets the namespace of this Network.
    /// </summary>
    public override Namespace Namespace
    {
      get
      {
        // Slot 0 of the inherited namespace is overwritten so that network names cannot clash with
        // node names at the same position.
        Namespace oResult = base.Namespace;
        oResult[0] = Namespace.NetworkRoot;
        return oResult;
      }
    }

    /// <summary>
    /// Denotes a method that is executed when the application channel has been changed.
    /// </summary>
    /// <param name="oNetwork">The network that raised the event.</param>
    /// <param name="oOldApplicationChannel">The old application channel.</param>
    /// <param name="oNewApplicationChannel">The new application channel.</param>
    public delegate void ApplicationChannelChangedHandler(Network oNetwork, ApplicationChannel oOldApplicationChannel, ApplicationChannel oNewApplicationChannel);

    /// <summary>
    /// Occurs when the application channel of the network has been changed.
    /// </summary>
    public event ApplicationChannelChangedHandler ApplicationChannelChanged;

    private ApplicationChannel mApplicationChannel;
    /// <summary>
    /// The application channel of the network.
    /// </summary>
    public ApplicationChannel ApplicationChannel
    {
      get
      {
        return mApplicationChannel;
      }
      internal set
      {
        // Subscribers get the old channel and the new one; the event is raised even when the value
        // does not change.
        ApplicationChannel oOldApplicationChannel = ApplicationChannel;
        mApplicationChannel = value;
        RaiseApplicationChannelChanged(oOldApplicationChannel);
      }
    }

    /// <summary>
    /// Returns all connected databases of the network.
    /// </summary>
    public IEnumerable<IDBNetwork> DBNetworks
    {
      get
      {
        // Without a node layer and application there is no database manager, so an empty list is
        // returned instead of null.
        if (ParentNodeLayer != null && ParentNodeLayer.ParentApplication != null)
        {
          return ParentNodeLayer.ParentApplication.Database.DBLibManager.GetAllNetworksForAppChannel(ApplicationChannel);
        }
        return new List<IDBNetwork>();
      }
    }

    /// <summary>
    /// The list of all nodes connected to this network.
    /// </summary>
    public ReadOnlyNodes Nodes
    {
      get
      {
        return mNodes;
      }
    }

    internal Nodes mNodes;

    /// <summary>
    /// Creates a new <see cref="Network"/> with a given name and adds it to <paramref name="oNodeLayer"/>.
    /// </summary>
    /// <param name="oNodeLayer">The node layer to which the network belongs.</param>
    /// <param name="oName">The network's qualified name (must be unique in node layer).</param>
    /// <param name="oApplicationChannel">The application channel of the network.</param>
    internal Network(
        NodeLayer oNodeLayer,
        string oName,
        ApplicationChannel oApplicationChannel)
      : base(oName, null)
    {
      Util.ThrowArgumentNullExceptionIfNull(oNodeLayer, "oNodeLayer");
      // The node collection must exist before the network joins the node layer, because
      // AllParameters and Traverse walk it.
      mNodes = new Nodes(this);
      mApplicationChannel = oApplicationChannel;
      // The manager is chained to the node layer's manager, which must already exist.
      moSystemVariableManager = new SystemVariableManager(oNodeLayer.SystemVariableManager);
      // Joining the collection sets the parent, so ParentNodeLayer is only non-null after this
      // line; the next two lines depend on it.
      oNodeLayer.mNetworks.Add(this);
      // Node attach and detach on this network are passed on to the node layer's events.
      mNodes.Attached += ParentNodeLayer.RaiseNodeAttached;
      mNodes.Detached += ParentNodeLayer.RaiseNodeDetached;
    }

    /// <summary>
    /// Returns an enumerable of all parameter groups including the groups of the nodes (in depth).
    /// </summary>
    public override IEnumerable<Group> AllParameterGroups
    {
      get
      {
        // Node groups come first and the network's own groups follow; Traverse keeps the same
        // order.
        foreach (Node oNode in Nodes)
        {
          foreach (Group oGroup in oNode.AllParameterGroups)
          {
            yield return oGroup;
          }
        }
        foreach (Group oGroup in base.AllParameterGroups)
        {
          yield return oGroup;
        }
      }
    }

    /// <summary>
    /// Returns an enumerable of all parameters including the parameters of the nodes
    /// on this network (in depth).
    /// </summary>
    public override IEnumerable<Parameter.Base> AllParameters
    {
      get
      {
        // Same order as AllParameterGroups: node parameters first, then this network's parameters.
        foreach (Node oNode in Nodes)
        {
          foreach (Parameter.Base oParameter in oNode.AllParameters)
          {
            yield return oParameter;
          }
        }
        foreach (Parameter.Base oParameter in base.AllParameters)
        {
          yield return oParameter;
        }
      }
    }

    /// <summary>
    /// Traverses the nodes of this network and then the stored parameter groups.
    /// </summary>
    /// <param name="oTraverser">The parameter traverser.</param>
    public override void Traverse(Traverser.Basic oTraverser)
    {
      TraverseAll(Nodes, oTraverser);
      base.Traverse(oTraverser);
    }

    /// <summary>
    /// The node layer.
    /// </summary>
    public NodeLayer ParentNodeLayer
    {
      get
      {
        // Null when the network has no parent or when its parent is not a node layer.
        return ParentParameterHolder as NodeLayer;
      }
    }

    /// <summary>
    /// The manager for all system variables of this Network.
    /// </summary>
    public SystemVariableManager SystemVariableManager
    {
      get
      {
        return moSystemVariableManager;
      }
    }

    /// <summary>
    /// Creates a new <see cref="Node"/> with a given name and sets the 
    /// DBName parameter value.
    /// </summary>
    /// <param name="oName">The node's name.</param>
    /// <param name="oDBName">The DBName of the node.</param>
    internal Node AddNewNode(string oName, string oDBName)
    {
      return new Node(this, oName, oDBName);
    }

    /// <summary>
    /// Creates a new <see cref="Node"/> with a given name and display name, and
    /// sets the DBName parameter value.
    /// </summary>
    /// <param name="oName">The node's name.</param>
    /// <param name="oDBName">The DBName of the node.</param>
    /// <param name="oDisplayName">The display name of the node.</param>
    internal Node AddNewNode(string oName, string oDBName, string oDisplayName)
    {
      return new Node(this, oName, oDBName, oDisplayName);
    }
    
    private void RaiseNameChanged(string oOldName)
    {
      if (NameChanged != null)
      {
        NameChanged(this, oOldName, Name);
      }
    }

    private void RaiseApplicationChannelChanged(ApplicationChannel oOldApplicationChannel)
    {
      if (ApplicationChannelChanged != null)
      {
        ApplicationChannelChanged(this, oOldApplicationChannel, ApplicationChannel);
      }
    }

    private SystemVariableManager moSystemVariableManager;
    }
}
