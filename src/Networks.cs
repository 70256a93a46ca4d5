/*
 * Holds a node layer's networks keyed by name, with ReadOnlyNetworks as the read-only view that
 * Networks builds through GetNewReadOnlyKeyedCollection and hands out through its implicit
 * conversion. Network's Name setter calls RenameNetwork before changing its own name, so the key
 * stays in step with the name.
 */
using Vector.CANalyzer;

namespace Vector.CANoe.NodeLayer.Configuration
{
  /// <summary>
  /// A collection of networks.
  /// </summary>
  public class ReadOnlyNetworks : ReadOnlyKeyedCollection<ReadOnlyNetworks, Networks, string, Network>
  {
    /// <summary>
    /// The nodelayer.
    /// </summary>
    public NodeLayer ParentNodeLayer
    {
      get
      {
        return mKeyedCollection.ParentNodeLayer;
      }
    }

    internal ReadOnlyNetworks(Networks oNetworks) : base(oNetworks)
    {
    }
  }

  /// <summary>
  /// A collection of networks.
  /// </summary>
  public class Networks : KeyedCollection<ReadOnlyNetworks, Networks, string, Network>
  {
    /// <summary>
    /// The nodelayer.
    /// </summary>
    public NodeLayer ParentNodeLayer
    {
      get
      {
        return (NodeLayer)ParentParameterHolder;
      }
    }

    internal Network RenameNetwork(string oOldName, string oNewName)
    {
      Network oNetwork = this[oOldName];
      // Re-keys the existing entry in place, so lookups by the old name stop matching and lookups
      // by the new one succeed.
      ChangeItemKey(oNetwork, oNewName);
      return oNetwork;
    }

    public static implicit operator ReadOnlyNetworks(Networks oNetworks)
    {
      return oNetworks.ReadOnlyKeyedCollection;
    }

    internal Networks(NodeLayer oNodeLayer) : base(oNodeLayer)
    {
    }

    protected override ReadOnlyNetworks GetNewReadOnlyKeyedCollection()
    {
      return new ReadOnlyNetworks(this);
    }

    protected override void BeforeRemoveItem(Network oNetwork)
    {
      // Runs before the network leaves the collection, so its system variables are undefined while
      // the network is still attached.
      oNetwork.SystemVariableManager.UndefineAllVariables();
    }
  }
}
