/*
 * Lets an implementer report its parent ParameterHolder and a Namespace from the Parameter
 * namespace, both read-only.
 */
using ConfigParameter = Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface IParentParameterHolder
    {
        ParameterHolder ParentParameterHolder
        {
            get;
        }

        ConfigParameter.Namespace Namespace
        {
            get;
        }
    }
}
