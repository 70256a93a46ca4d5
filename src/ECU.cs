using System;

using System.Linq;

namespace Vector.CANoe.NodeLayer.Configuration
{
  public
    class
      ECU
    : ParameterHolder
  {
    #region Public Constructors

    /// <summary>
    ///   Defines the property values of ECU
    /// </summary>
    /// <param name="oName">
    ///   ECU name
    /// </param>
    /// <param name="oNode">
    ///   Node
    /// </param>
    public
      ECU(string oName, Node oNode)
      : this(oName, oNode, null)
    {
    }


    /// <summary>
    ///   Defines the property values of ECU
    /// </summary>
    /// <param name="oName">
    ///   ECU name
    /// </param>
    /// <param name="oNode">
    ///   Node
    /// </param>
    /// <param name="oInfo">
    ///   String that I can be used to hold additional information
    /// </param>
    public
      ECU(string oName, Node oNode, string oInfo)
      : base(oName, oInfo)
    {
      // The public constructors require a node; only the internal one creates an ECU with no
      // nodes.
      Util.ThrowArgumentNullExceptionIfNull(oNode, "oNode");

      // The node collection is owned by this ECU and is never null after construction.
      mNodes = new ECUNodes(this);
      mNodes.Add(oNode);
    }

    #endregion

    #region Constructors

    /// <summary>
    ///   Initializes an instance of the class ECU with the specified Name, children initialized
    /// </summary>
    /// <param name="oName">
    ///   The name of the ECU
    /// </param>
    internal
      ECU(string oName)
      : base(oName, null)
    {
      mNodes = new ECUNodes(this);
    }

    #endregion

    #region Public Methods


    /// <summary>
    ///   location of the ECU in the parameter tree
    /// </summary>
    /// <returns>
    ///   Namespace of the ECU
    /// </returns>
    public override
        Parameter.Namespace
    Namespace
    {
      get
      {
        // The first namespace segment is replaced with a fixed marker, so every ECU path starts
        // the same way whatever the ECU's name.
        Parameter.Namespace oNamespace = base.Namespace;
        oNamespace[0] = Parameter.Namespace.ECURoot;

        return oNamespace;
      }
    }


    /// <summary>
    ///   NodeLayer containing the instance
    /// </summary>
    public
      NodeLayer
    ParentNodeLayer
    {
      get
      {
        // The cast gives null when the ECU is not under a NodeLayer.
        return ParentParameterHolder as NodeLayer;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Gets the collection of nodes of the instance
    /// </summary>
    private ECUNodes mNodes;

    public
      ECUNodes
    Nodes
    {
      get
      {
        return mNodes;
      }
    }

    #endregion
  }


  public
    class
      ReadOnlyECUs
    : ReadOnlyKeyedCollection<ReadOnlyECUs, ECUs, string, ECU>
  {
    /// <summary>
    ///   NodeLayer containing the instance
    /// </summary>
    public
      NodeLayer
    ParentNodeLayer
    {
      get
      {
        // Delegates to the wrapped writable collection.
        return mKeyedCollection.ParentNodeLayer;
      }
    }


    internal
      ReadOnlyECUs(ECUs oECUs)
      : base(oECUs)
    {
    }
  }


  public
    class
      ECUs
      : KeyedCollection<ReadOnlyECUs, ECUs, string, ECU>
  {
    /// <summary>
    ///   NodeLayer containing the instance
    /// </summary>
    public
      NodeLayer
    ParentNodeLayer
    {
      get
      {
        // A direct cast, so it throws if the owner is not a NodeLayer.
        return (NodeLayer) ParentParameterHolder;
      }
    }

    #region Operators

    /// <summary>
    ///   Conversion to ReadOnlyECUs
    /// </summary>
    /// <returns>
    ///   ReadOnlyECUs instance associated with given ECUs instance
    /// </returns>
    public static implicit operator
      ReadOnlyECUs(ECUs oECUs)
    {
      // Returns the read-only view that the collection holds, not a new copy.
      return oECUs.ReadOnlyKeyedCollection;
    }

    #endregion

    #region Constructors

    /// <summary>
    ///   Helper ctor because ctor is internal to keep API clean
    /// </summary>
    /// <param name="oNodeLayer">
    ///   NodeLayer owning this instance of ECUs
    /// </param>
    internal
      ECUs(NodeLayer oNodeLayer)
      : base(oNodeLayer)
    {
    }

    #endregion

    protected override
      ReadOnlyECUs
    GetNewReadOnlyKeyedCollection()
    {
      return new ReadOnlyECUs(this);
    }


    /// <summary>
    /// Called between insertion and the attached event, so listeners already see the parent set.
    /// </summary>
    protected override
      void
    AfterInsertItemBeforeRaiseAttached(ECU oECU)
    {
      // Only set parent no events are being fired here. The base class fires eventjust after this call.
      // We have to do it this way because no parent collection is required to create ECU
      if(oECU.ParentCollection == null)
      {
        // An ECU that already has a parent collection keeps it.
        oECU.ParentCollection = this;
      }

    }

    protected override
      void
    InsertItem(int nIndex, ECU oECU)
    {
      // The check runs against the owning NodeLayer's ECUs, which must be a NodeLayer or the cast
      // throws.
      ECUs oECUs = ((NodeLayer)ParentParameterHolder).ECUs;
      foreach (Node oNode in oECU.Nodes)
      {
        foreach (ECU oExistingECU in oECUs)
        {
          // A node may belong to only one ECU in the layer; any clash throws before the ECU is
          // inserted, so the collection is left unchanged.
          if(oExistingECU.Nodes.Contains(oNode))
          {
            throw new ArgumentException("ECU node " + oNode.Name + " is already attached to ECU " + oExistingECU.Name, "oECU");
          }
        }
      }

      base.InsertItem(nIndex, oECU);

    }
  }
}
