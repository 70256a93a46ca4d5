namespace Vector.CANoe.NodeLayer.Configuration
{
    /// <summary>
    /// A read-only collection of NodeLayer objects that provides a key to value mapping.
    /// Provides access to the elements of the collection via a ReadOnlyDictionary. (A ReadOnlyKeyedCollection is also a ReadOnlyDictionary)
    /// </summary>

    public class ReadOnlyNodeLayers :
        ReadOnlyKeyedCollection<ReadOnlyNodeLayers, NodeLayers, string, NodeLayer>
    {
        /// <summary>
        /// The Application object this ReadOnlyNodeLayers object is attached to.
        /// </summary>
        public Application ParentApplication
        {
            // Delegates to the wrapped NodeLayers, so the value always matches the modifiable
            // collection.
            get
            {
                return mKeyedCollection.ParentApplication;
            }
        }

        internal ReadOnlyNodeLayers(NodeLayers oNodeLayers) :
            base(oNodeLayers)
        {
        }
    }

    /// <summary>
    /// A collection of NodeLayer objects that provides a key to value mapping.
    /// <para>
    /// A collection of NodeLayer objects that allows accessing the elements via a key.
    /// Beside the usual IKeyedCollection members, the NodeLayer object provides a 
    /// ReadOnlyNodeLayers member that return a read-only collection. (Though the object itself is not read-only, one RO-interface can be cast
    /// or implicitely casted to a ReadOnlyNodeLayers object.)
    /// </para>
    /// </summary>

    public class NodeLayers :
        KeyedCollection<ReadOnlyNodeLayers, NodeLayers, string, NodeLayer>
    {
        /// <summary>
        /// The Application object this keyed collection nodelayer object is attached to.
        /// </summary>
        public readonly Application ParentApplication;

        public static implicit operator ReadOnlyNodeLayers(NodeLayers oNodeLayers)
        {
            return oNodeLayers.ReadOnlyKeyedCollection;
        }

        /// <summary>
        /// Passes no parent holder, so Namespace of this collection is always the "##Unattached##"
        /// fallback. The owning Application is stored separately and must not be null.
        /// </summary>
        internal NodeLayers(Application oApplication)
            : base(null)
        {
            // Validated after the base constructor has already created the read-only view.
            Util.ThrowArgumentNullExceptionIfNull(oApplication, "oApplication");
            ParentApplication = oApplication;
        }

        protected override ReadOnlyNodeLayers GetNewReadOnlyKeyedCollection()
        {
            return new ReadOnlyNodeLayers(this);
        }
    }
}
