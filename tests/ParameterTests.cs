/*
 * Checks the parameter tree of a node layer. It covers typed parameters with ranges, defaults and
 * change events inside nested groups; listing and depth-first traversal, by delegate or by a
 * Traverser.Basic subclass that can stop; and pruning of emptied groups. It also covers saved
 * values addressed by namespace strings, which update an existing parameter or create legacy
 * networks, nodes, ECUs, groups and parameters, and the parsing of such strings into their parts.
 * Layers are loaded through Host from the test assembly, so their namespaces carry Host.LayerKey.
 * MakeTree builds the fixed tree that the traversal tests compare against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Xunit;

namespace Vector.CANoe.NodeLayer.Configuration.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// Records each visit as holder or parameter name, depth and index, and stops at the name
        /// StopAt.
        /// </summary>
        private class Recorder : Traverser.Basic
        {
            /// <summary>
            /// Each visit is a marker, the name, then depth and index run together: "&lt;G20" is
            /// entering group G at depth 2, index 0; "&gt;G20" is leaving it.
            /// </summary>
            public readonly List<string> Visits = new List<string>();
            public string StopAt;

            public override bool BeforeSubmerge(ParameterHolder oParameterHolder)
            {
                Visits.Add("<" + oParameterHolder.Name + Depth + Index);
                // A false here skips the holder's contents and its leave visit, but the walk goes
                // on.
                return oParameterHolder.Name != StopAt;
            }

            public override bool AfterSubmerge(ParameterHolder oParameterHolder)
            {
                Visits.Add(">" + oParameterHolder.Name + Depth + Index);
                return oParameterHolder.Name != StopAt;
            }

            public override bool Operation(Base oParameter)
            {
                Visits.Add(oParameter.Name + Depth + Index);
                // A false here ends the whole walk.
                return oParameter.Name != StopAt;
            }
        }

        /// <summary>
        /// A layer with network N, nodes D (group G with P1) and E (group H with P6), N's own P2,
        /// the layer's group LG (P3) and its own P4 and P5.
        /// </summary>
        private static NodeLayer MakeTree()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            Network oNetwork = oNodeLayer.AddNewNetwork("N", new ApplicationChannel(1, 1));
            oNetwork.AddNewNode("D", "DB::D").AddNewGroup("G", new IntegerParameter("P1", 1));
            oNetwork.AddNewNode("E", "DB::E").AddNewGroup("H", new IntegerParameter("P6", 6));
            // P2 is added straight to the network, outside any group, as P4 and P5 are on the
            // layer.
            oNetwork.Parameters.Add(new IntegerParameter("P2", 2));
            oNodeLayer.AddNewGroup("LG", new IntegerParameter("P3", 3));
            oNodeLayer.Parameters.Add(new IntegerParameter("P4", 4));
            oNodeLayer.Parameters.Add(new IntegerParameter("P5", 5));
            return oNodeLayer;
        }

        /// <summary>
        /// Values for EnumParameter; the test uses Reverse to Drive as its range.
        /// </summary>
        private enum Gear
        {
            Park, Reverse, Neutral, Drive
        }

        [Fact]
        public void ParametersInGroupsKeepTheirRangesValuesAndDefaults()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            IntegerParameter oInteger = new IntegerParameter("Integer", 0, 5, 10);
            DoubleParameter oDouble = new DoubleParameter("Double", 0, 0.5, 1);
            StringParameter oString = new StringParameter("String", false, "a");
            EnumParameter oEnum = new EnumParameter("Enum", Gear.Reverse, Gear.Neutral, Gear.Drive);
            // Passing a Group nests it: Outer holds Inner, which holds the integer. The double
            // goes into Inner later, and the string and enum into Outer itself.
            Group oGroup = oNodeLayer.AddNewGroup("Outer", new Group("Inner", oInteger));
            oGroup.ParameterGroups["Inner"].Parameters.Add(oDouble);
            oGroup.Parameters.Add(oString);
            oGroup.Parameters.Add(oEnum);
            List<string> oChanges = new List<string>();
            // The handler gets the old and new value. The reset below fires it too, so two changes
            // are recorded.
            oInteger.ValueChanged += (oParameter, nOld, nNew) => oChanges.Add(nOld + " to " + nNew);

            oInteger.Value = 7;
            oDouble.Value = 1;
            oString.Value = "b";
            oEnum.Value = Gear.Drive;

            // Inner's parameters come before Outer's own. ValueObject gives integers as long, and
            // a double reports its type as Float.
            Assert.Equal(new object[] { 7L, 1.0, "b", Gear.Drive }, oGroup.AllParameters.Select(oParameter => oParameter.ValueObject));
            Assert.Equal(new string[] { "Integer", "Float", "String", "Enumeration" }, oGroup.AllParameters.Select(oParameter => oParameter.Type));
            Assert.False(oInteger.IsDefault);
            // ResetToDefaultValue returns the parameter itself and puts back 5, the constructor's
            // middle argument.
            Assert.Same(oInteger, oInteger.ResetToDefaultValue());
            Assert.Equal(5, oInteger.Value);
            Assert.True(oInteger.IsDefault);
            Assert.Equal(new string[] { "5 to 7", "7 to 5" }, oChanges);
            // A group's namespace is ##NodeLayer##, the layer key, then the group path, all joined
            // by "::".
            Assert.Equal("##NodeLayer##::" + Host.LayerKey + "::Outer::Inner", (string)oGroup.ParameterGroups["Inner"].Namespace);
            // ParseValue takes minimum, text and maximum, in that order.
            Assert.Equal(7, IntegerParameter.ParseValue(0, "7", 10));
            Assert.Equal(1.0, DoubleParameter.ParseValue(0, "1", 2));
            Assert.Equal(Gear.Neutral, EnumParameter.ParseValue(Gear.Park, "Neutral", Gear.Drive));
        }

        [Fact]
        public void ParameterRangesAndReadOnlyAreEnforced()
        {
            IntegerParameter oParameter = new IntegerParameter("Integer", 0, 5, 10);

            // Constructor order is minimum, default, maximum: a default of 11 above the maximum 10
            // is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new IntegerParameter("Integer", 0, 11, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => oParameter.Value = 11);
            // A parameter made with only a name and a value rejects assignment, yet
            // ResetToDefaultValue still works and yields that value.
            Assert.Throws<InvalidOperationException>(() => new DoubleParameter("Double", 1).Value = 1);
            Assert.Equal(1.0, ((DoubleParameter)new DoubleParameter("Double", 1).ResetToDefaultValue()).Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => IntegerParameter.ParseValue(0, "11", 10));
            // The refused assignment of 11 left the value at its default 5.
            Assert.Equal(5, oParameter.Value);
        }

        [Fact]
        public void TreeListsAndTraversesParametersInOrder()
        {
            NodeLayer oNodeLayer = MakeTree();
            List<string> oVisits = new List<string>();

            // The delegate receives the holder, the parameter (null for a holder visit), true on
            // entering or false on leaving, then depth and index.
            oNodeLayer.Traverse((oParameterHolder, oParameter, bBefore, nDepth, nIndex) =>
            {
                oVisits.Add((oParameter != null ? oParameter.Name : (bBefore ? "<" : ">") + oParameterHolder.Name) + nDepth + nIndex);
                return true;
            });

            // Nodes' parameters under N come before N's own P2, and the layer's group before its
            // own P4 and P5. AllParameterGroups lists groups only, not networks or nodes.
            Assert.Equal(new string[] { "P1", "P6", "P2", "P3", "P4", "P5" }, oNodeLayer.AllParameters.Select(oParameter => oParameter.Name));
            Assert.Equal(new string[] { "G", "H", "LG" }, oNodeLayer.AllParameterGroups.Select(oGroup => oGroup.Name));
            // The index counts siblings of the same kind. D and E are 0 and 1 at depth 1, while
            // network N and group LG are both 0 at depth 0, and P4 and P5 are 0 and 1.
            Assert.Equal(new string[] { "<N00", "<D10", "<G20", "P130", ">G20", ">D10", "<E11", "<H20", "P630", ">H20", ">E11", "P210", ">N00", "<LG00", "P310", ">LG00", "P400", "P501" }, oVisits);
        }

        /// <summary>
        /// StopAt names the visit that returns false. A false on entering D, N or LG skips that
        /// holder's contents and leave visit, and the walk continues. A skipped holder is not
        /// counted, so E's index becomes 0. A false from P4 ends the walk, so P5 is never visited.
        /// </summary>
        [Theory]
        [InlineData("D", new string[] { "<N00", "<D10", "<E10", "<H20", "P630", ">H20", ">E10", "P210", ">N00", "<LG00", "P310", ">LG00", "P400", "P501" })]
        [InlineData("N", new string[] { "<N00", "<LG00", "P310", ">LG00", "P400", "P501" })]
        [InlineData("LG", new string[] { "<N00", "<D10", "<G20", "P130", ">G20", ">D10", "<E11", "<H20", "P630", ">H20", ">E11", "P210", ">N00", "<LG00", "P400", "P501" })]
        [InlineData("P4", new string[] { "<N00", "<D10", "<G20", "P130", ">G20", ">D10", "<E11", "<H20", "P630", ">H20", ">E11", "P210", ">N00", "<LG00", "P310", ">LG00", "P400" })]
        public void TraversalStopsWhereTheVisitorSaysFalse(string oStopAt, string[] oVisits)
        {
            Recorder oRecorder = new Recorder { StopAt = oStopAt };

            MakeTree().Traverse(oRecorder);

            Assert.Equal(oVisits, oRecorder.Visits);
        }

        [Fact]
        public void RemovingTheLastParameterRemovesTheGroupsItLeavesEmpty()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            IntegerParameter oParameter = new IntegerParameter("P", 1);
            oNodeLayer.AddNewGroup("Outer", new Group("Inner", oParameter));
            oNodeLayer.AddNewGroup("Kept", new IntegerParameter("Q", 2));

            // Inner loses its only parameter and is removed; Outer is then empty and removed as
            // well, while Kept stays.
            oNodeLayer.ParameterGroups["Outer"].ParameterGroups["Inner"].Parameters.Remove(oParameter);

            Assert.Equal(new string[] { "Kept" }, oNodeLayer.ParameterGroups.Select(oGroup => oGroup.Name));
        }

        [Fact]
        public void SavedValuesUpdateParametersOrAreAddedAsLegacy()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            IntegerParameter oParameter = new IntegerParameter("P", 0, 1, 10);
            oNodeLayer.AddNewNetwork("Body", new ApplicationChannel(1, 1)).AddNewNode("Door", "Body::Door").AddNewGroup("G", oParameter);

            // Layer key, network Body, node Door and group G all exist, so P is updated in place
            // from 1 to 7 and stays non-legacy.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##Node##::" + Host.LayerKey + "::Body::Door::G", new IntegerParameter("P", 7));
            // The layer has no group LG, so the group and its parameter are created and marked
            // legacy.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##NodeLayer##::" + Host.LayerKey + "::LG", new IntegerParameter("L", 1));
            // The unknown network Old is created as legacy, holding group NG.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##Network##::" + Host.LayerKey + "::Old::NG", new IntegerParameter("N", 2));
            // Network and node are both unknown and both created as legacy; the saved 3 becomes
            // the new parameter's value, read back as a long.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##Node##::" + Host.LayerKey + "::Lost::Ghost::DG", new IntegerParameter("D", 3));
            // ##ECU## addresses an ECU by name, which is created as legacy.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##ECU##::" + Host.LayerKey + "::Gateway::EG", new IntegerParameter("E", 4));

            Assert.Equal(7, oParameter.Value);
            Assert.False(oParameter.Legacy);
            Assert.True(oNodeLayer.ParameterGroups["LG"].Legacy && oNodeLayer.ParameterGroups["LG"].Parameters["L"].Legacy);
            Assert.True(oNodeLayer.Networks["Old"].Legacy && oNodeLayer.Networks["Old"].ParameterGroups["NG"].Parameters["N"].Legacy);
            Assert.True(oNodeLayer.Networks["Lost"].Legacy && oNodeLayer.Networks["Lost"].Nodes["Ghost"].Legacy);
            Assert.Equal(3L, oNodeLayer.Networks["Lost"].Nodes["Ghost"].ParameterGroups["DG"].Parameters["D"].ValueObject);
            Assert.True(oNodeLayer.ECUs["Gateway"].Legacy);
            Assert.Equal(4L, oNodeLayer.ECUs["Gateway"].ParameterGroups["EG"].Parameters["E"].ValueObject);
        }

        [Fact]
        public void SavedValueLeavesAReadOnlyParameterAsItIs()
        {
            NodeLayer oNodeLayer = new Host().LoadLayer();
            // Made without a range, like the parameter shown to reject assignment above.
            IntegerParameter oParameter = new IntegerParameter("P", 1);
            oNodeLayer.Parameters.Add(oParameter);

            // A namespace with only the layer key addresses the layer's own parameters. The saved
            // 7 is ignored without an exception.
            oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue("##NodeLayer##::" + Host.LayerKey, new IntegerParameter("P", 7));

            Assert.Equal(1, oParameter.Value);
        }

        /// <summary>
        /// The prefix sets how many names come before the variable part: NodeLayer one, Network
        /// two, Node three, ECU two. With too few names, as in ##Node##::L::N, or with no prefix,
        /// nothing is split off and the whole text is the variable part.
        /// </summary>
        [Theory]
        [InlineData("##NodeLayer##::L::G", "L", null, null, null, "G")]
        [InlineData("##Network##::L::N::G", "L", "N", null, null, "G")]
        [InlineData("##Node##::L::N::D::G::H", "L", "N", "D", null, "G::H")]
        [InlineData("##ECU##::L::E::G", "L", null, null, "E", "G")]
        [InlineData("##Node##::L::N", null, null, null, null, "##Node##::L::N")]
        [InlineData("G::H", null, null, null, null, "G::H")]
        public void NamespaceKnowsItsKindAndVariablePart(string oText, string oNodeLayerName, string oNetworkName, string oNodeName, string oECUName, string oVariablePart)
        {
            Namespace oNamespace = new Namespace(oText);

            Assert.Equal(oNodeLayerName, oNamespace.NodeLayerName);
            Assert.Equal(oNetworkName, oNamespace.NetworkName);
            Assert.Equal(oNodeName, oNamespace.NodeName);
            Assert.Equal(oECUName, oNamespace.ECUName);
            Assert.Equal(oVariablePart, (string)oNamespace.VariablePartClone());
        }

        [Fact]
        public void NamespaceBuiltOnAnotherLeavesTheOtherAsItIs()
        {
            Namespace oParent = new Namespace("G");

            // The child joins H onto G with "::", and the parent keeps G.
            Namespace oChild = new Namespace(oParent, "H");

            Assert.Equal("G::H", (string)oChild);
            Assert.Equal("G", (string)oParent);
        }
    }
}
