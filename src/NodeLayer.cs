/*
 * Models a node layer as the root parameter holder of a configuration. It owns the networks and
 * ECUs, a system variable manager built on the application's manager, its assembly and a
 * configuration interface. Legacy parameters are routed by the root of their namespace to the
 * layer itself, a network, a node of a network or an ECU, creating objects flagged Legacy when the
 * target is missing. Network attach and detach events of the owned collection are raised again as
 * layer events, while node events fire only through RaiseNodeAttached and RaiseNodeDetached.
 * DatabaseChanged forwards the application's event and needs the layer to be in an application's
 * node-layer collection when the first handler is added and when the last is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer;
using Vector.CANalyzer.DatabaseUtils;
using System.Threading;
using System.Reflection;
using Vector.CANoe.SystemVariables;
using Vector.CANoe.NodeLayer.Configuration.Traverser;
using Vector.COMdbLib;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public class NodeLayer: ParameterHolder
    {
        /// <summary>
        /// Wraps one fully qualified name. The Namespace constructor splits it on "::", so
        /// "##Network##::L1::CAN1::Speed" becomes four elements.
        /// </summary>
        internal void AddAsLegacyParameterOrUpdateParameterValue(string oNamespaceName, Parameter.Base oParameter)
        {
            AddAsLegacyParameterOrUpdateParameterValue(new Parameter.Namespace(new string[] { oNamespaceName }), oParameter);
        }

        /// <summary>
        /// Hides the base method so that names with a network, node or ECU root reach the matching
        /// child object. The root markers are distinct, so at most one branch runs. A relative
        /// namespace matches none of them and nothing is done with the parameter.
        /// </summary>
        internal new void AddAsLegacyParameterOrUpdateParameterValue(Parameter.Namespace oGroupNamespace, Parameter.Base oParameter)
        {
            if (oGroupNamespace.IsNodeLayerName)
            {
                // Only the part after the root and the layer name is passed on. For example,
                // "##NodeLayer##::L1::Speed" hands "Speed" to the base.
                base.AddAsLegacyParameterOrUpdateParameterValue(oGroupNamespace.VariablePartClone(), oParameter);
            }

            // For "##Network##::L1::CAN1::Speed" the network key is "CAN1" and that network
            // receives "Speed". A missing network is created through AddNewNetwork and flagged
            // Legacy.
            if (oGroupNamespace.IsNetworkName)
            {
                Network oNetwork;
                if (!mNetworks.Contains(oGroupNamespace.NetworkName))
                {
                    oNetwork = AddNewNetwork(oGroupNamespace.NetworkName, new ApplicationChannel(0, 0));
                    oNetwork.Legacy = true;
                }
                else
                {
                    oNetwork = Networks[oGroupNamespace.NetworkName];
                }

                oNetwork.AddAsLegacyParameterOrUpdateParameterValue(oGroupNamespace.VariablePartClone(), oParameter);
            }

            // Node names carry both levels. For "##Node##::L1::CAN1::Door::Speed", network CAN1 is
            // found or created first, then node Door inside it, and the node receives "Speed".
            if (oGroupNamespace.IsNodeName)
            {
                Network oNetwork;
                if (!mNetworks.Contains(oGroupNamespace.NetworkName))
                {
                    oNetwork = AddNewNetwork(oGroupNamespace.NetworkName, new ApplicationChannel(0, 0));
                    oNetwork.Legacy = true;
                }
                else
                {
                    oNetwork = Networks[oGroupNamespace.NetworkName];
                }

                Node oNode;
                if (!oNetwork.mNodes.Contains(oGroupNamespace.NodeName))
                {
                    oNode = oNetwork.AddNewNode(oGroupNamespace.NodeName, oGroupNamespace.NodeName, "");
                    oNode.Legacy = true;
                }
                else
                {
                    oNode = oNetwork.Nodes[oGroupNamespace.NodeName];                    
                }

                oNode.AddAsLegacyParameterOrUpdateParameterValue(oGroupNamespace.VariablePartClone(), oParameter);
            }

            // The ECU name is element 2. For "##ECU##::L1::Gateway::Speed", ECU Gateway is found,
            // or created, flagged Legacy and added to ECUs, and it then receives "Speed".
            if (oGroupNamespace.IsECUName)
            {
                ECU oECU;
                if (!ECUs.Contains(oGroupNamespace.ECUName))
                {
                    oECU = new ECU(oGroupNamespace.ECUName);
                    oECU.Legacy = true;
                    ECUs.Add(oECU);
                }
                else
                {
                    oECU = ECUs[oGroupNamespace.ECUName];
                }

                oECU.AddAsLegacyParameterOrUpdateParameterValue(oGroupNamespace.VariablePartClone(), oParameter);
            }

        }

        public override Parameter.Namespace Namespace
        {
            get
            {
                // The first element of the inherited namespace is replaced by the node-layer root,
                // which makes the result absolute.
                Parameter.Namespace oNamespace = base.Namespace;

                oNamespace[0] = Parameter.Namespace.NodeLayerRoot;

                return oNamespace;
            }
        }

        public delegate void DatabaseChangedHandler(NodeLayer oNodeLayer, IEnumerable<IDatabase> oDatabases);

        private DatabaseChangedHandler mDatabaseChanged;
        /// <summary>
        /// The layer subscribes to the application's event only while it has handlers of its own:
        /// the first add hooks in and the last remove unhooks. The lock keeps the null check and
        /// the hook or unhook together, so two threads cannot both subscribe.
        /// </summary>
        public event DatabaseChangedHandler DatabaseChanged
        {
            add
            {
                lock (mDatabaseChangedLock)
                {
                    if (mDatabaseChanged == null)
                    {
                        // ParentApplication is null once the layer has left its NodeLayers
                        // collection, because removal clears ParentCollection.
                        if (ParentApplication == null)
                        {
                            throw new System.InvalidOperationException("DatabaseChanged handler must be attached before node layer is removed from application");
                        }
                        ParentApplication.DatabaseChanged += RaiseDatabaseChanged;
                    }

                    mDatabaseChanged += value;
                }
            }

            remove
            {
                lock (mDatabaseChangedLock)
                {
                    mDatabaseChanged -= value;
                    // The application subscription is dropped only after the last handler is gone.
                    if (mDatabaseChanged == null)
                    {
                        if (ParentApplication == null)
                        {
                            throw new System.InvalidOperationException("DatabaseChanged handler must be detached before node layer is removed from application");
                        }
                        ParentApplication.DatabaseChanged -= RaiseDatabaseChanged;
                    }
                }
            }
        }

        private void RaiseDatabaseChanged(Application oApplication, Database oDatabase)
        {
            // The local copy guards against a concurrent removal. Handlers receive the Databases
            // sequence of the changed database rather than the Database object itself.
            DatabaseChangedHandler oHandler = mDatabaseChanged;
            if (oHandler != null) oHandler(this, oDatabase.Databases);
        }

        /// <summary>
        /// One lock per layer, created with the instance and shared by the add and remove accessors
        /// of DatabaseChanged.
        /// </summary>
        private object mDatabaseChangedLock = new object();
        
        internal NodeLayer(Application oApplication, Assembly oAssembly, string oName, IConfiguration oConfiguration, ulong nNodeLayerSystemVariableClientHandle): base(oName, null)
        {
            Util.ThrowArgumentNullExceptionIfNull(oApplication, "oApplication");
            Util.ThrowArgumentNullExceptionIfNull(oConfiguration, "oConfiguration");

            Assembly = oAssembly;
            mConfiguration = oConfiguration;
            mNetworks = new Networks(this);
            mECUs = new ECUs(this);
            // The layer is added to the application only after Networks and ECUs exist, so code
            // triggered by this Add finds them. The network event forwarding and the system
            // variable manager are set up afterwards and are not yet in place during that call.
            oApplication.NodeLayers.Add(this);
            mNetworks.Attached += RaiseNetworkAttached;
            mNetworks.Detached += RaiseNetworkDetached;
            // Built on the application's manager, using the handle given to this layer.
            moSystemVariableManager = new SystemVariableManager(oApplication.SystemVariableManager, nNodeLayerSystemVariableClientHandle);
        }

        ///<summary>Contains all Networks of the Configuration</summary>
        internal Networks mNetworks;

        /// <summary>
        /// Lazy sequence over each network's nodes in network order; ECUs are not visited.
        /// </summary>
        public IEnumerable<Node> AllNodes
        {
            get
            {
                foreach (Network oNetwork in Networks)
                {
                    foreach (Node oNode in oNetwork.Nodes)
                    {
                        yield return oNode;
                    }
                }
            }
        }

        /// <summary>
        /// Network groups come first, then the layer's own groups. ECU groups are not included,
        /// while Traverse does visit ECUs.
        /// </summary>
        public override IEnumerable<Parameter.Group> AllParameterGroups
        {
            get
            {
                foreach (Network oNetwork in Networks)
                {
                    foreach (Parameter.Group oGroup in oNetwork.AllParameterGroups)
                    {
                        yield return oGroup;
                    }
                }

                foreach (Parameter.Group oGroup in base.AllParameterGroups)
                {
                    yield return oGroup;
                }
            }
        }

        /// <summary>
        /// Same order as AllParameterGroups: network parameters first, then the layer's own
        /// parameters.
        /// </summary>
        public override IEnumerable<Parameter.Base> AllParameters
        {
            get
            {
                foreach (Network oNetwork in Networks)
                {
                    foreach (Parameter.Base oParameter in oNetwork.AllParameters)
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
        /// Visits networks, then ECUs, then the layer's own content through the base.
        /// </summary>
        public override void Traverse(Basic oTraverser)
        {
            TraverseAll<Network>(Networks, oTraverser);
            TraverseAll<ECU>(ECUs, oTraverser);
            
            base.Traverse(oTraverser);
        }

        #region network

        public delegate void NetworkAttachedDetachedHandler(NodeLayer oNodeLayer, ReadOnlyNetworks oNetworks, Network oNetwork);
        
        private NetworkAttachedDetachedHandler mNetworkAttached;
        /// <summary>
        /// Same compare-and-swap loop as the collection events. The combined delegate is stored
        /// only if the field still holds the value it was built from; otherwise it is rebuilt.
        /// </summary>
        public event NetworkAttachedDetachedHandler NetworkAttached
        {
            add
            {
                NetworkAttachedDetachedHandler oOldHandler;
                NetworkAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNetworkAttached;
                    oThatChangedHandler = (NetworkAttachedDetachedHandler)System.Delegate.Combine(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NetworkAttachedDetachedHandler>(
                    ref mNetworkAttached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }

            remove
            {
                NetworkAttachedDetachedHandler oOldHandler;
                NetworkAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNetworkAttached;
                    oThatChangedHandler = (NetworkAttachedDetachedHandler)System.Delegate.Remove(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NetworkAttachedDetachedHandler>(
                    ref mNetworkAttached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }
        }

        private NetworkAttachedDetachedHandler mNetworkDetached;
        public event NetworkAttachedDetachedHandler NetworkDetached
        {
            add
            {
                NetworkAttachedDetachedHandler oOldHandler;
                NetworkAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNetworkDetached;
                    oThatChangedHandler = (NetworkAttachedDetachedHandler)System.Delegate.Combine(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NetworkAttachedDetachedHandler>(
                    ref mNetworkDetached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }

            remove
            {
                NetworkAttachedDetachedHandler oOldHandler;
                NetworkAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNetworkDetached;
                    oThatChangedHandler = (NetworkAttachedDetachedHandler)System.Delegate.Remove(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NetworkAttachedDetachedHandler>(
                    ref mNetworkDetached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }
        }
        
        internal Network AddNewNetwork(string oName, ApplicationChannel oApplicationChannel)
        {
            return new Network(this, oName, oApplicationChannel);
        }

        ///<summary>Provides read access to all Networks of the Configuration</summary>
        public ReadOnlyNetworks Networks
        {
            get
            {
                // Code outside the assembly gets only the read-only view; changes go through
                // mNetworks.
                return mNetworks.ReadOnlyKeyedCollection;
            }
        }

        /// <summary>
        /// Subscribed to mNetworks.Attached in the constructor, so every network inserted into the
        /// layer's collection is reported with this layer as sender.
        /// </summary>
        protected void RaiseNetworkAttached(Networks oNetworks, Network oNetwork)
        {
            NetworkAttachedDetachedHandler oHandler = mNetworkAttached;
            if (oHandler != null) oHandler(this, oNetworks, oNetwork);
        }

        /// <summary>
        /// Wired to mNetworks.Detached in the constructor.
        /// </summary>
        protected void RaiseNetworkDetached(Networks oNetworks, Network oNetwork)
        {
            NetworkAttachedDetachedHandler oHandler = mNetworkDetached;
            if (oHandler != null) oHandler(this, oNetworks, oNetwork);
        }
        
        #endregion
        
        #region ECU

        private ECUs mECUs;
        /// <summary>
        /// Unlike Networks, the mutable collection is exposed here, so callers can add and remove
        /// ECUs directly.
        /// </summary>
        public ECUs ECUs
        {
            get
            {
                return mECUs;
            }
        } 

        #endregion

        #region Node Attach Detach

        public delegate void NodeAttachedDetachedHandler(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode);

        /// <summary>
        /// Unlike the network events, these are not connected to any collection here. They fire
        /// only when RaiseNodeAttached or RaiseNodeDetached is called.
        /// </summary>
        NodeAttachedDetachedHandler mNodeAttached;
        public event NodeAttachedDetachedHandler NodeAttached
        {
            add
            {
                NodeAttachedDetachedHandler oOldHandler;
                NodeAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNodeAttached;
                    oThatChangedHandler = (NodeAttachedDetachedHandler)System.Delegate.Combine(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NodeAttachedDetachedHandler>(
                    ref mNodeAttached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }

            remove
            {
                NodeAttachedDetachedHandler oOldHandler;
                NodeAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNodeAttached;
                    oThatChangedHandler = (NodeAttachedDetachedHandler)System.Delegate.Remove(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NodeAttachedDetachedHandler>(
                    ref mNodeAttached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }
        }

        NodeAttachedDetachedHandler mNodeDetached;
        public event NodeAttachedDetachedHandler NodeDetached
        {
            add
            {
                NodeAttachedDetachedHandler oOldHandler;
                NodeAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNodeDetached;
                    oThatChangedHandler = (NodeAttachedDetachedHandler)System.Delegate.Combine(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NodeAttachedDetachedHandler>(
                    ref mNodeDetached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }

            remove
            {
                NodeAttachedDetachedHandler oOldHandler;
                NodeAttachedDetachedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mNodeDetached;
                    oThatChangedHandler = (NodeAttachedDetachedHandler)System.Delegate.Remove(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<NodeAttachedDetachedHandler>(
                    ref mNodeDetached, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }
        }

        /// <summary>
        /// Snapshot of the delegate so a concurrent unsubscribe cannot cause a call on null.
        /// </summary>
        internal void RaiseNodeAttached(Nodes oNodes, Node oNode)
        {
            NodeAttachedDetachedHandler oHandler = mNodeAttached;
            if (oHandler != null) oHandler(this, oNodes, oNode);
        }

        internal void RaiseNodeDetached(Nodes oNodes, Node oNode)
        {
            NodeAttachedDetachedHandler oHandler = mNodeDetached;
            if (oHandler != null) oHandler(this, oNodes, oNode);
        }

        #endregion

        /// <summary>
        /// The configuration object given at construction. It is never null, because the
        /// constructor rejects null.
        /// </summary>
        internal IConfiguration ConfigurationInterface
        {
            get
            {
                return mConfiguration;
            }
        }

        private IConfiguration mConfiguration;

        /// <summary>
        /// Derived from the owning collection's read-only view. It is null before the layer is
        /// added and after it is removed, because the collection sets and clears ParentCollection.
        /// </summary>
        public Application ParentApplication
        {
            get
            {
                if (ParentCollection != null)
                {
                    return ((ReadOnlyNodeLayers)this.ParentCollection).ParentApplication;
                }
                return null;
            }
        }

        private SystemVariableManager moSystemVariableManager;

        /// <summary>
        /// Provides access to the node layer's system variables
        /// </summary>
        public SystemVariableManager SystemVariableManager
        {
            get
            {
                return moSystemVariableManager;
            }
        }
        
        public delegate void OnFileModifiedHandler(string oFileName);

        /// <summary>
        /// Set once in the constructor. It may be null, since the constructor checks only the
        /// application and the configuration.
        /// </summary>
        public readonly Assembly Assembly;
    }

}
