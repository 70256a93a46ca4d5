namespace Vector.CANoe.NodeLayer.Configuration
{
  /// <summary>
  /// Holds all Nodes of an ECU
  /// </summary>
  public class ReadOnlyECUNodes : ReadOnlyKeyedCollection<ReadOnlyECUNodes, ECUNodes, string, Node>
  {
    /// <summary>
    /// The parent of this collection. For ECUNodes the ParentECU and ParentParameterHolder are always equal.
    /// </summary>
    public ECU ParentECU
    {
      // Forwarded to the wrapped writable collection.
      get { return this.mKeyedCollection.ParentECU; }
    }

    internal ReadOnlyECUNodes(ECUNodes oNodes)
    : base(oNodes)
    {
    }
  }
}
