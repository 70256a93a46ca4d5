// Stand-in for the host program's database utilities, which can't be had here.
namespace Vector.CANalyzer.DatabaseUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Vector.CANalyzer.Database;
    using Vector.COMdbLib;

    /// <summary>
    /// Gives the content of the databases that the database service holds at the time of each
    /// call.
    /// </summary>
    public class DBLibManager : IDisposable
    {
        private DatabaseService moDatabaseService;

        public DBLibManager(Vector.CANalyzer.Database.IDatabase oDatabase)
        {
            moDatabaseService = (DatabaseService)oDatabase;
        }

        public IDatabaseSet Databases
        {
            get
            {
                return new DatabaseSet(moDatabaseService.Databases);
            }
        }

        public IDBNetworkSet Networks
        {
            get
            {
                return new DBNetworkSet(moDatabaseService.Databases);
            }
        }

        /// <summary>
        /// A node of a database loaded on several channels is given once.
        /// </summary>
        public IEnumerable<INode> Nodes
        {
            get
            {
                return moDatabaseService.Databases.SelectMany(oDatabase => oDatabase.Nodes)
                    .GroupBy(oNode => GetNetworkName(oNode.DBNetwork) + "::" + oNode.Name)
                    .Select(oGroup => oGroup.First());
            }
        }

        public IEnumerable<IFrameOrPDU> FrameOrPDUs
        {
            get
            {
                return moDatabaseService.Databases.SelectMany(oDatabase => oDatabase.FrameOrPDUs);
            }
        }

        public IEnvVarSet EnvVars
        {
            get
            {
                return new EnvVarSet(moDatabaseService.Databases.SelectMany(oDatabase => oDatabase.EnvVars));
            }
        }

        /// <summary>
        /// Definitions of the same name are given once.
        /// </summary>
        public IEnumerable<IAttributeDefinition> AttributeDefinitions
        {
            get
            {
                return moDatabaseService.Databases.SelectMany(oDatabase => oDatabase.AttributeDefinitions)
                    .GroupBy(oDefinition => oDefinition.Name)
                    .Select(oGroup => oGroup.First());
            }
        }

        public IEnumerable<IDBNetwork> GetAllNetworksForAppChannel(ApplicationChannel oApplicationChannel)
        {
            return moDatabaseService.Databases.Where(oDatabase => oDatabase.ApplicationChannel.Equals(oApplicationChannel)).ToList();
        }

        public string GetNetworkName(IDBNetwork oDBNetwork)
        {
            return ((DbcDatabase)oDBNetwork).Name;
        }

        /// <summary>
        /// The stand-in holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
