using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace ExampleHost
{
    /// <summary>
    /// A small node layer: each node gets a group with one parameter and one system variable,
    /// which Finalize undefines again.
    /// </summary>
    public class ExampleLayer : IConfiguration
    {
        public void Initialize(Application oApplication, NodeLayer oNodeLayer)
        {
            oNodeLayer.NodeAttached += NodeAttached;
        }

        private void NodeAttached(NodeLayer oNodeLayer, ReadOnlyNodes oNodes, Node oNode)
        {
            oNode.AddNewGroup("Settings", new IntegerParameter("CycleTime", 10, 100, 1000));
            oNode.SystemVariableManager.DefineVariable(new SystemVariableManager.SystemVariableDefinition("Example::" + oNode.Name + "::CycleTime", false, 10, 100, 1000));
        }

        public void Finalize(Application oApplication, NodeLayer oNodeLayer)
        {
            foreach (Node oNode in oNodeLayer.AllNodes)
            {
                oNode.SystemVariableManager.UndefineAllVariables();
            }
        }
    }
}
