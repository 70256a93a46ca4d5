/*
 * A plug-in that does nothing and requires 9.1 SP2, used to test refusal.
 */
namespace Vector.CANoe.NodeLayer.Configuration.Tests
{
    [RequiredVersion(9, 1, 2)]
    public class NewerPlugin : IConfiguration
    {
        public void Initialize(Application oApplication, NodeLayer oNodeLayer)
        {
        }

        public void Finalize(Application oApplication, NodeLayer oNodeLayer)
        {
        }
    }
}
