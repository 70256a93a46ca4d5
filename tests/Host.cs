using System;
using System.IO;
using Vector.CANalyzer;
using Vector.CANalyzer.Database;
using Vector.CANoe.SystemVariables;

namespace Vector.CANoe.NodeLayer.Configuration.Tests
{
    /// <summary>
    /// The plug-in that the tests load from their own assembly file. Initialize and Finalize leave
    /// their call in the node layer's Tag: its name, the application and the layer's parent
    /// application at that time.
    /// </summary>
    [RequiredVersion(9, 0, 0)]
    public class TestPlugin : IConfiguration
    {
        public void Initialize(Application oApplication, NodeLayer oNodeLayer)
        {
            oNodeLayer.Tag = Tuple.Create("Initialize", oApplication, oNodeLayer.ParentApplication);
        }

        public void Finalize(Application oApplication, NodeLayer oNodeLayer)
        {
            oNodeLayer.Tag = Tuple.Create("Finalize", oApplication, oNodeLayer.ParentApplication);
        }
    }

    /// <summary>
    /// Plays the host program's part as the example host does: the stand-in services and the
    /// Application of version 9.0 SP0.
    /// </summary>
    internal class Host
    {
        public const string LayerKey = "NODELAYER.CONFIGURATION.TESTS";

        public readonly DatabaseService DatabaseService = new DatabaseService();
        public readonly SystemVariablesManager SystemVariables = new SystemVariablesManager();
        public readonly HostServices Services = new HostServices();
        public readonly Application Application;

        public Host() : this(new ApplicationVersion(9, 0, 0))
        {
        }

        public Host(ApplicationVersion oVersion)
        {
            Application = new Application("/configurations/test.cfg", DatabaseService, SystemVariables, Services, Services, Services, Services, oVersion);
        }

        /// <summary>
        /// Loads the test assembly, whose plug-in is TestPlugin, with the client handle 1.
        /// </summary>
        public NodeLayer LoadLayer()
        {
            return Application.LoadNodeLayer(typeof(Host).Assembly.Location, 1);
        }

        /// <summary>
        /// Writes PowerTrain.dbc into a new folder and returns its path.
        /// </summary>
        public static string WriteDatabase()
        {
            string oPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "PowerTrain.dbc");
            File.WriteAllLines(oPath, new string[]
            {
                "BU_: Engine Gearbox",
                "BO_ 100 EngineData: 8 Engine",
                "BO_ 200 GearboxData: 8 Gearbox",
                "EV_ EngineTemperature: 0 [0|150] \"degC\" 90 1 DUMMY_NODE_VECTOR0 Vector__XXX;",
                "BA_DEF_ BU_ \"NodeLayerModules\" STRING ;",
            });
            return oPath;
        }
    }
}
