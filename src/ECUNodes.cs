/*
 * Holds the nodes assigned to one ECU, keyed so that nodes from different networks may share a
 * node key. Adding a node sets its ECU to the owning ECU. Removing a node clears that link, and
 * removing the last node also takes the ECU out of its own parent collection.
 */
using System.Collections.Generic;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public class ECUNodes
      : KeyedCollection<ReadOnlyECUNodes, ECUNodes, string, Node>
    {
        public static implicit operator ReadOnlyECUNodes(ECUNodes oECUNodes)
        {
            return oECUNodes.ReadOnlyKeyedCollection;
        }

        internal ECUNodes(ECU oECU)
            : base(oECU)
        {
        }

        protected override ReadOnlyECUNodes GetNewReadOnlyKeyedCollection()
        {
            return new ReadOnlyECUNodes(this);
        }

        /// <summary>
        /// The network key is put in front of the node key. For example, network "CAN1" and node
        /// "Door" give the key "CAN1Door".
        /// </summary>
        protected override string GetKeyForItem(Node oNode)
        {
            return oNode.ParentNetwork.Key + oNode.Key;
        }

        protected override void InsertItem(int nIndex, Node oNode)
        {
            base.InsertItem(nIndex, oNode);

            oNode.ECU = ParentECU;
        }

        protected override void BeforeRemoveItem(Node oNode)
        {
            oNode.ECU = null;

            if (Count == 1)
            {
                ECUs oECUs = (ECUs)ParentParameterHolder.ParentCollection;
                if (oECUs != null)
                {
                    oECUs.Remove(ParentECU);
                }
            }
        }

        /// <summary>
        /// Overrides the base, which would set the node's ParentCollection to null, so taking a
        /// node off an ECU leaves that link unchanged.
        /// </summary>
        protected override void AfterRemoveItemAndRaiseDetached(Node oNode)
        {
            // empty
        }

        public ECU ParentECU
        {
            get { return (ECU)ParentParameterHolder; }
        }
    }
}
