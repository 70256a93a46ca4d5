/*
 * Setup and teardown hooks, each given the application and the node layer.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface IConfiguration
    {
        void Initialize(Application oApplication, NodeLayer oNodeLayer);

        void Finalize(Application oApplication, NodeLayer oNodeLayer);
    }
}
