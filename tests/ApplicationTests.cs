/*
 * Checks the Application that hosts layer plug-ins. It must expose the services it was built with
 * and load a layer from an assembly file, naming it after the file and running the plug-in's
 * Initialize. Unloading must run Finalize and drop the layer, and Dispose must release the
 * database manager. The tests also cover constructor argument checks and version gating: a
 * plug-in's RequiredVersion is compared major, then minor, then SP. A refusal, like a file that is
 * no assembly or holds no plug-in, comes out as NodelayerLoadException with a fixed message
 * prefix. Each test builds its own Host, so tests share no state.
 */
using System;
using System.IO;
using Vector.CANalyzer;
using Vector.CANalyzer.Database;
using Vector.CANoe.SystemVariables;
using Xunit;

namespace Vector.CANoe.NodeLayer.Configuration.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void PluginReadsTheHostServicesFromTheApplication()
        {
            Host oHost = new Host();

            // TestPlugin stored (call name, application, parent application) in Tag during
            // Initialize; Item2 is the Application the plug-in was handed.
            Application oApplication = ((Tuple<string, Application, Application>)oHost.LoadLayer().Tag).Item2;

            Assert.Equal("/configurations/test.cfg", oApplication.ConfigurationPath);
            Assert.Same(oHost.SystemVariables, oApplication.SystemVariableManager);
            Assert.Same(oHost.Services, oApplication.FileChangeManager);
            Assert.Same(oHost.Services, oApplication.FileSynchronization);
            Assert.Same(oHost.Services, oApplication.WriteWindow);
            Assert.Same(oHost.Services, oApplication.UsedFiles);
            // The database is loaded after the layer, yet the Application's database view shows
            // it, so the view follows loads made later.
            oHost.DatabaseService.Load(Host.WriteDatabase(), new ApplicationChannel(1, 1));
            Assert.Single(oApplication.Database.Databases);
        }

        [Fact]
        public void LoadNodeLayerKeysTheLayerByFileNameAndInitializesThePlugin()
        {
            Host oHost = new Host();
            // A renamed copy of the test assembly, so the layer name can be seen to come from the
            // file name.
            string oPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Copied.Config.dll");
            File.Copy(typeof(Host).Assembly.Location, oPath);

            NodeLayer oNodeLayer = oHost.Application.LoadNodeLayer(oPath, 1);

            Assert.Equal("COPIED", oNodeLayer.Name);
            Assert.Same(oNodeLayer, oHost.Application.NodeLayers["COPIED"]);
            // Initialize already saw the layer's ParentApplication set to the same Application.
            Assert.Equal(Tuple.Create("Initialize", oHost.Application, oHost.Application), oNodeLayer.Tag);
        }

        [Fact]
        public void UnloadNodeLayerFinalizesThePluginAndRemovesTheLayer()
        {
            Host oHost = new Host();
            NodeLayer oNodeLayer = oHost.LoadLayer();

            // Unload finds the layer by file name alone: a path in another folder, with the name
            // in lower case, still matches.
            Assert.True(oHost.Application.UnloadNodeLayer("/elsewhere/nodelayer.configuration.tests.dll"));

            // Finalize ran while the layer still had its parent application; afterwards the layer
            // is gone.
            Assert.Equal(Tuple.Create("Finalize", oHost.Application, oHost.Application), oNodeLayer.Tag);
            Assert.Empty(oHost.Application.NodeLayers);
        }

        [Fact]
        public void DisposeReleasesTheDatabaseManager()
        {
            Host oHost = new Host();
            // After the database view has been read, one DBLibManager is registered with the
            // service; Dispose must remove it.
            Assert.Empty(oHost.Application.Database.Networks);
            Assert.Single(oHost.DatabaseService.DBLibManagers);

            oHost.Application.Dispose();

            Assert.Empty(oHost.DatabaseService.DBLibManagers);
        }

        /// <summary>
        /// Index -1 stands for an empty configuration path and expects a plain ArgumentException.
        /// Every other index nulls one constructor argument and expects ArgumentNullException
        /// naming that parameter.
        /// </summary>
        [Theory]
        [InlineData(-1, "oConfigurationPath")]
        [InlineData(0, "oConfigurationPath")]
        [InlineData(1, "oDatabase")]
        [InlineData(2, "oSystemVariableManager")]
        [InlineData(3, "oFileChangeManager")]
        [InlineData(4, "oFileSynchronization")]
        [InlineData(5, "oWriteWindow")]
        [InlineData(6, "oUsedFiles")]
        public void ApplicationRejectsANullServiceAndAnEmptyPath(int nNullArgument, string oParameterName)
        {
            HostServices oServices = new HostServices();
            object[] oArguments = { "test.cfg", new DatabaseService(), new SystemVariablesManager(), oServices, oServices, oServices, oServices };
            if (nNullArgument < 0)
            {
                oArguments[0] = "";
            }
            else
            {
                oArguments[nNullArgument] = null;
            }

            ArgumentException oException = Assert.ThrowsAny<ArgumentException>(() => new Application((string)oArguments[0],
                (Vector.CANalyzer.Database.IDatabase)oArguments[1], (ISystemVariablesManagerWritable)oArguments[2], (IFileChangeManager)oArguments[3],
                (IFileSynchronization)oArguments[4], (IWriteWindow)oArguments[5], (IUsedFiles)oArguments[6], null));

            Assert.Equal(oParameterName, oException.ParamName);
            // The exact type is compared because ThrowsAny also accepts the derived
            // ArgumentNullException.
            Assert.Equal(nNullArgument < 0 ? typeof(ArgumentException) : typeof(ArgumentNullException), oException.GetType());
        }

        /// <summary>
        /// The host runs SP 1. The test assembly needs 9.0 SP0, above 8.5; NewerPlugin.dll needs
        /// 9.1 SP2, above 9.1 SP1. The message adds SP only when it is not zero.
        /// </summary>
        [Theory]
        [InlineData("NodeLayer.Configuration.Tests.dll", 8, 5, "It requires the application version 9.0 or higher.")]
        [InlineData("NewerPlugin.dll", 9, 1, "It requires the application version 9.1 SP2 or higher.")]
        public void LoadNodeLayerRefusesAPluginThatRequiresANewerVersion(string oFileName, short nMajor, short nMinor, string oMessageEnd)
        {
            Host oHost = new Host(new ApplicationVersion(nMajor, nMinor, 1));

            NodelayerLoadException oException = Assert.Throws<NodelayerLoadException>(
                () => oHost.Application.LoadNodeLayer(Path.Combine(AppContext.BaseDirectory, oFileName), 1));

            Assert.Equal("Loading of nodelayer configuration " + oFileName + " failed. " + oMessageEnd, oException.Message);
            // A refused layer is not added to NodeLayers.
            Assert.Empty(oHost.Application.NodeLayers);
        }

        /// <summary>
        /// For example, required 9.0.2 against 9.1.0 fits, because the higher minor decides before
        /// SP is looked at; against 9.0.1 it fails on SP.
        /// </summary>
        [Theory]
        [InlineData(9, 0, 0, 9, 0, 0, true)]
        [InlineData(8, 5, 2, 9, 0, 0, true)]
        [InlineData(9, 1, 0, 9, 0, 5, false)]
        [InlineData(9, 0, 2, 9, 1, 0, true)]
        [InlineData(9, 0, 2, 9, 0, 1, false)]
        [InlineData(10, 0, 0, 9, 9, 9, false)]
        public void RequiredVersionComparesMajorThenMinorThenSP(short nMajor, short nMinor, short nSP, short nAppMajor, short nAppMinor, short nAppSP, bool bFits)
        {
            Assert.Equal(bFits, new RequiredVersionAttribute(nMajor, nMinor, nSP).Fits(new ApplicationVersion(nAppMajor, nAppMinor, nAppSP)));
        }

        /// <summary>
        /// A JSON file is not an assembly, and HostStubs.dll serves as an assembly without a
        /// plug-in. Only the message prefix is checked, since the reason differs.
        /// </summary>
        [Theory]
        [InlineData("NodeLayer.Configuration.Tests.deps.json")]
        [InlineData("HostStubs.dll")]
        public void LoadNodeLayerFailsForANonAssemblyOrAnAssemblyWithoutPlugin(string oFileName)
        {
            Host oHost = new Host();

            NodelayerLoadException oException = Assert.Throws<NodelayerLoadException>(
                () => oHost.Application.LoadNodeLayer(Path.Combine(AppContext.BaseDirectory, oFileName), 1));

            Assert.StartsWith("Loading of nodelayer configuration " + oFileName + " failed. ", oException.Message);
        }
    }
}
