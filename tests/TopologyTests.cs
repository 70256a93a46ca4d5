/*
 * Exercises the node-layer configuration model through a Host. The tests build networks, nodes and
 * ECUs, change them, and check several results: the events raised and their order, the namespace
 * strings, how loaded databases resolve, the rules for ECU membership, how system variables are
 * scoped, and the cleanup that follows when a node leaves its network. Each test makes its own
 * Host and layer, so no state carries over between tests. Several tests detach a node by removing
 * it straight from the network's mNodes collection and then check what follows from that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer;
using Vector.COMdbLib;
using Xunit;

namespace Vector.CANoe.NodeLayer.Configuration.Tests
{
    public class TopologyTests
    {
        /// <summary>
        /// One ordered event list collects notifications from the layer, the network and the node,
        /// so the final assertion checks both which events fire and the order in which they fire.
        /// </summary>
        [Fact]
        public void HostBuildsAndChangesTheTopology()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            List<string> oEvents = new List<string>();
            // The layer handlers are attached before AddNewNetwork, so the network's own
            // attachment is recorded as the first event.
            oNodeLayer.NetworkAttached += (oLayer, oNetworks, oAttached) => oEvents.Add("attached " + oAttached.Name);
            oNodeLayer.NodeAttached += (oLayer, oNodes, oAttached) => oEvents.Add("attached " + oAttached.Name);
            oNodeLayer.NodeDetached += (oLayer, oNodes, oDetached) => oEvents.Add("detached " + oDetached.Name);

            Network oNetwork = oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1));
            // The rename and channel handlers can only be attached once the network exists, so its
            // creation is not recorded through them.
            oNetwork.NameChanged += (oChanged, oOld, oNew) => oEvents.Add(oOld + " renamed " + oNew);
            oNetwork.ApplicationChannelChanged += (oChanged, oOld, oNew) => oEvents.Add("channel " + oOld.Channel + " to " + oNew.Channel);
            Node oNode = oNetwork.AddNewNode("Door", "Body::Door");
            oNode.TitleChanged += (oChanged, oOld, oNew) => oEvents.Add(oOld + " titled " + oNew);
            oNetwork.Name = "Comfort";
            oNetwork.ApplicationChannel = new ApplicationChannel(1, 2);
            oNode.Title = "Front door";
            ECU oECU = new ECU("Gateway", oNode);
            oNodeLayer.ECUs.Add(oECU);

            Assert.Same(oNetwork, oNodeLayer.Networks["Comfort"]);
            // Each namespace is built as a "##Kind##::" tag followed by the layer key and a path.
            // Nodes include their network in the path ("Comfort::Door"), while ECUs hang directly
            // off the layer key.
            Assert.Equal("##NodeLayer##::" + Host.LayerKey, (string)oNodeLayer.Namespace);
            Assert.Equal("##Network##::" + Host.LayerKey + "::Comfort", (string)oNetwork.Namespace);
            Assert.Equal("##Node##::" + Host.LayerKey + "::Comfort::Door", (string)oNode.Namespace);
            Assert.Equal("##ECU##::" + Host.LayerKey + "::Gateway", (string)oECU.Namespace);

            // Removing the node through mNodes raises NodeDetached and clears ParentNetwork. The
            // non-legacy network stays in the layer even though it is now empty.
            oNetwork.mNodes.Remove(oNode);

            Assert.Equal(new string[] { "attached Body", "attached Door", "Body renamed Comfort", "channel 1 to 2", "Door titled Front door", "detached Door" }, oEvents);
            Assert.Null(oNode.ParentNetwork);
            Assert.Same(oNetwork, oNodeLayer.Networks.Single());
        }

        [Fact]
        public void DatabaseGivesTheLoadedDatabasesAndNodesResolveTheirDBNode()
        {
            Host oHost = new Host();
            Network oNetwork = oHost.LoadLayer().AddNewNetwork("Drive", new ApplicationChannel(1, 1));
            Network oOtherNetwork = oNetwork.ParentNodeLayer.AddNewNetwork("Other", new ApplicationChannel(1, 2));
            Node oNode = oNetwork.AddNewNode("Motor", "PowerTrain::Engine");

            // The database is loaded after the nodes exist and only on channel (1,1). That matches
            // "Drive" but not "Other" on (1,2), which is why the last assertion expects no DB
            // networks for "Other".
            oHost.DatabaseService.Load(Host.WriteDatabase(), new ApplicationChannel(1, 1));

            Database oDatabase = oHost.Application.Database;
            Assert.Single(oDatabase.Databases);
            Assert.Single(oDatabase.Networks);
            Assert.Equal(new string[] { "Engine", "Gearbox" }, oDatabase.Nodes.Select(oDBNode => oDBNode.Name));
            Assert.Equal(2, oDatabase.FrameOrPDUs.Count());
            Assert.Equal(new string[] { "EngineTemperature" }, oDatabase.EnvVars);
            Assert.Single(oDatabase.AttributeDefinitions);
            // The node's second name "PowerTrain::Engine" picks the database network "PowerTrain"
            // and the node "Engine". DisplayName then shows "Engine" rather than "Motor", and
            // QualifiedDisplayName prefixes it with the network name, giving "Drive::Engine".
            Assert.Equal("Engine", oNode.DBNode.Name);
            Assert.Equal("Engine", oNode.DisplayName);
            Assert.Equal("Drive::Engine", oNode.QualifiedDisplayName);
            Assert.Equal("PowerTrain", oNode.DBNetworkNameCANoe);
            Assert.Equal(oDatabase.Networks, oNetwork.DBNetworks);
            Assert.Empty(oOtherNetwork.DBNetworks);
        }

        [Fact]
        public void DatabaseChangeReachesEveryLevelAndNodesResolveAfresh()
        {
            Host oHost = new Host();
            string oPath = Host.WriteDatabase();
            oHost.DatabaseService.Load(oPath, new ApplicationChannel(1, 1));
            NodeLayer oNodeLayer = oHost.LoadLayer();
            Network oNetwork = oNodeLayer.AddNewNetwork("Drive", new ApplicationChannel(1, 1));
            Node oNode = oNetwork.AddNewNode("Motor", "PowerTrain::Engine");
            Node oOtherNode = oNetwork.AddNewNode("Gear", "PowerTrain::Gearbox");
            List<string> oEvents = new List<string>();
            oHost.Application.DatabaseChanged += (oApplication, oDatabase) => oEvents.Add("application");
            oNodeLayer.DatabaseChanged += (oLayer, oDatabases) => oEvents.Add("layer " + oDatabases.Count());
            oNetwork.DatabaseChanged += (oChanged, oDBNetworks) => oEvents.Add("network " + oDBNetworks.Count());
            oNode.DatabaseChanged += (oChanged, oDBNode) => oEvents.Add("node");
            // DBNode is overridden by hand with the Gearbox node, so the final check shows that a
            // reload resolves the node again from its own "PowerTrain::Engine" name.
            oNode.DBNode = oOtherNode.DBNode;

            // Loading the same file a second time raises DatabaseChanged on every level. Per the
            // assertion below, the network and the layer each report two entries afterwards.
            oHost.DatabaseService.Load(oPath, new ApplicationChannel(1, 1));

            // The events arrive from the bottom up: node, network, layer, then application.
            Assert.Equal(new string[] { "node", "network 2", "layer 2", "application" }, oEvents);
            Assert.Equal("Engine", oNode.DBNode.Name);
        }

        [Fact]
        public void RemovingTheLastNodeOfAnECURemovesTheECU()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            Network oNetwork = oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1));
            Node oNode = oNetwork.AddNewNode("Door", "Body::Door");
            ECU oECU = new ECU("Gateway", oNode);
            oNodeLayer.ECUs.Add(oECU);
            Assert.Same(oNodeLayer, oECU.ParentNodeLayer);
            Assert.Same(oECU, oNode.ECU);

            // The node was the ECU's only member, so detaching it removes the ECU from the layer
            // and clears the node's ECU reference.
            oNetwork.mNodes.Remove(oNode);

            Assert.Empty(oNodeLayer.ECUs);
            Assert.Null(oNode.ECU);
        }

        [Fact]
        public void ANodeOfOneECUIsRefusedForAnother()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            Node oNode = oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1)).AddNewNode("Door", "Body::Door");
            oNodeLayer.ECUs.Add(new ECU("Gateway", oNode));

            // A node may belong to only one ECU. A second ECU built on the same node is refused
            // when it is added to the layer's collection.
            ArgumentException oException = Assert.Throws<ArgumentException>(() => oNodeLayer.ECUs.Add(new ECU("Other", oNode)));

            Assert.StartsWith("ECU node Door is already attached to ECU Gateway", oException.Message);

            // The refused ECU is not left in the collection.
            Assert.Single(oNodeLayer.ECUs);
        }

        [Fact]
        public void SystemVariablesAreDefinedAndUndefinedPerLayerNetworkAndNode()
        {
            Host oHost = new Host();
            NodeLayer oNodeLayer = oHost.LoadLayer();
            Network oNetwork = oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1));
            Node oNode = oNetwork.AddNewNode("Door", "Body::Door");

            Assert.True(oNodeLayer.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Layer::Mode", false, "On")));
            // Variable names are shared across levels. A name already defined by the layer cannot
            // be defined again by the network, so DefineVariable returns false.
            Assert.False(oNetwork.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Layer::Mode", false, "Off")));
            Assert.True(oNetwork.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Body::Load", false, 0, 1, 10)));
            Assert.True(oNetwork.SystemVariableManager.UndefineVariable("Body::Load"));
            Assert.True(oNode.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Door::Open", false, 0, 0, 1)));
            Assert.True(oNode.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Door::Lock::State", false, 0, 0, 1)));
            Assert.True(oNode.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Door::Locks::Count", false, 0, 0, 1)));
            // UndefineNamespace matches whole "::" segments. "Door::Lock::State" goes, but
            // "Door::Locks::Count" stays even though its name begins with the same characters.
            Assert.True(oNode.SystemVariableManager.UndefineNamespace("Door::Lock"));
            Assert.Equal(new string[] { "Door::Open", "Door::Locks::Count" }, oNode.SystemVariableManager.DefinedSystemVariableNames);
            // A variable defined at layer level shows up in the host-wide store under its full
            // name.
            Assert.Equal(1UL, oHost.SystemVariables.Variables["Layer::Mode"]);

            oNetwork.mNodes.Remove(oNode);

            // Detaching the node drops every variable it defined. "Body::Load" was already
            // undefined, so only the layer's variable is left.
            Assert.Equal(new string[] { "Layer::Mode" }, oHost.SystemVariables.Variables.Keys);
        }

        [Fact]
        public void RemovingTheOnlyNodeOfALegacyNetworkRemovesTheNetwork()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            // Adding a legacy parameter under a node namespace creates the network "Old" and the
            // node "Ghost" named in that path.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##Node##::" + Host.LayerKey + "::Old::Ghost::Group", new Parameter.IntegerParameter("Value", 1));
            Network oNetwork = oNodeLayer.Networks["Old"];

            // Removing the only node of a legacy network also removes the network from the layer.
            oNetwork.mNodes.Remove(oNetwork.Nodes["Ghost"]);

            Assert.Empty(oNodeLayer.Networks);
        }

        [Fact]
        public void DatabaseChangedCannotBeAttachedAfterLeavingTheParent()
        {
            Host oHost = new Host();
            NodeLayer oNodeLayer = oHost.LoadLayer();
            Network oNetwork = oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1));
            Node oNode = oNetwork.AddNewNode("Door", "Body::Door");
            // Marking the network legacy means removing its only node also takes the network out
            // of the layer, as the previous test shows. After the layer is unloaded, all three
            // objects are therefore detached from their parents.
            oNetwork.Legacy = true;
            oNetwork.mNodes.Remove(oNode);
            oHost.Application.UnloadNodeLayer(typeof(Host).Assembly.Location);

            // Once an object has left its parent, subscribing to DatabaseChanged throws
            // InvalidOperationException at the node, network and layer level alike.
            Assert.Throws<InvalidOperationException>(() => oNode.DatabaseChanged += (oChanged, oDBNode) => { });
            Assert.Throws<InvalidOperationException>(() => oNetwork.DatabaseChanged += (oChanged, oDBNetworks) => { });
            Assert.Throws<InvalidOperationException>(() => oNodeLayer.DatabaseChanged += (oLayer, oDatabases) => { });
        }
    }
}
