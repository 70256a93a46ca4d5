/*
 * Holds the Node objects of one Network, keyed by string, with ReadOnlyNodes as a read-only view
 * that reports the same parent network. When a node is inserted, the collection subscribes to its
 * DatabaseChanged event, and the handler clears the node's DBNode. Removal first undefines the
 * node's system variables and detaches it from its ECU, then drops the subscription. When the last
 * node leaves a network flagged Legacy, that network is removed from its node layer.
 */
using System.Collections.Generic;
using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANoe.NodeLayer.Configuration
{
    ///<summary>This class represents the node container</summary>
    public class ReadOnlyNodes : ReadOnlyKeyedCollection<ReadOnlyNodes, Nodes, string, Node>
    {
        public Network ParentNetwork
        {
            get
            {
                return mKeyedCollection.ParentNetwork;
            }
        }

        internal ReadOnlyNodes(Nodes oNodes)
            : base(oNodes)
        { }
    }

    ///<summary>This class represents the node container</summary>
    public class Nodes : KeyedCollection<ReadOnlyNodes, Nodes, string, Node>
    {
        public Network ParentNetwork
        {
            get
            {
                // The holder is cast directly, so a parent that is not a Network throws
                // InvalidCastException instead of returning null.
                return (Network)ParentParameterHolder;
            }
        }

        /// <summary>
        /// Lets a Nodes instance be passed wherever ReadOnlyNodes is expected by handing back its
        /// cached read-only view.
        /// </summary>
        public static implicit operator ReadOnlyNodes(Nodes oNodes)
        {
            return oNodes.ReadOnlyKeyedCollection;
        }
        
        internal Nodes(Network oNetwork) : base(oNetwork) { }

        protected override ReadOnlyNodes GetNewReadOnlyKeyedCollection()
        {
            return new ReadOnlyNodes(this);
        }

        protected override void AfterInsertItemBeforeRaiseAttached(Node oNode)
        {
            base.AfterInsertItemBeforeRaiseAttached(oNode);
            oNode.DatabaseChanged += Node_DatabaseChanged;
        }

        internal void Node_DatabaseChanged(Node oNode, Vector.COMdbLib.INode oDBNode)
        {
            oNode.DBNode = null;
        }

        protected override void BeforeRemoveItem(Node oNode)
        {
            // Runs while the node is still in the collection, before it is detached.
            oNode.SystemVariableManager.UndefineAllVariables();
            if (oNode.ECU != null)
            {
                oNode.ECU.Nodes.Remove(oNode);
            }
        }

        protected override void AfterRemoveItemAndRaiseDetached(Node oNode)
        {
            // The handler is removed before the legacy cleanup, while the network is still in its
            // node layer, mirroring the subscription made on insert so a removed node no longer
            // clears DBNode through this collection.
            oNode.DatabaseChanged -= Node_DatabaseChanged;
            // Count is read after the removal, so zero means the node just removed was the last
            // one.
            if (this.Count == 0)
            {
                NodeLayer oNodeLayer = this.ParentNetwork.ParentNodeLayer;
                if (oNodeLayer!=null && ParentNetwork.Legacy)
                {
                    oNodeLayer.mNetworks.Remove(this.ParentNetwork);
                }
            }
            base.AfterRemoveItemAndRaiseDetached(oNode);
        }
    }
}
