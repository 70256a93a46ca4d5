// Stand-in for the host program's database library, which can't be had here. A database is
// read from a CAN database file (.dbc): only its node, frame, environment variable and
// attribute definition lines.
namespace Vector.COMdbLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Vector.CANalyzer;

    public interface IDatabaseSet : IEnumerable<IDatabase>
    {
    }

    public interface IDBNetworkSet : IEnumerable<IDBNetwork>
    {
    }

    public interface IEnvVarSet : IEnumerable<string>
    {
    }

    public interface INetwork
    {
    }

    public interface IDBNetwork : INetwork
    {
    }

    public interface INode
    {
        string Name
        {
            get;
        }

        IDBNetwork DBNetwork
        {
            get;
        }
    }

    public interface IFrameOrPDU
    {
    }

    public interface IAttributeDefinition
    {
    }

    internal class DatabaseSet : List<IDatabase>, IDatabaseSet
    {
        public DatabaseSet(IEnumerable<IDatabase> oDatabases) : base(oDatabases) { }
    }

    internal class DBNetworkSet : List<IDBNetwork>, IDBNetworkSet
    {
        public DBNetworkSet(IEnumerable<IDBNetwork> oNetworks) : base(oNetworks) { }
    }

    internal class EnvVarSet : List<string>, IEnvVarSet
    {
        public EnvVarSet(IEnumerable<string> oEnvVars) : base(oEnvVars) { }
    }

    internal class DbcNode : INode
    {
        public string Name { get; private set; }
        public IDBNetwork DBNetwork { get; private set; }

        public DbcNode(string oName, IDBNetwork oDBNetwork)
        {
            Name = oName;
            DBNetwork = oDBNetwork;
        }
    }

    /// <summary>
    /// A frame or an attribute definition, known by its name.
    /// </summary>
    internal class DbcObject : IFrameOrPDU, IAttributeDefinition
    {
        public string Name { get; private set; }

        public DbcObject(string oName)
        {
            Name = oName;
        }
    }

    /// <summary>
    /// One .dbc file loaded on an application channel. It is a database and its one network,
    /// named after the file without its extension.
    /// </summary>
    internal class DbcDatabase : IDatabase, IDBNetwork
    {
        public readonly string Name;
        public readonly ApplicationChannel ApplicationChannel;
        internal readonly List<INode> Nodes = new List<INode>();
        internal readonly List<IFrameOrPDU> FrameOrPDUs = new List<IFrameOrPDU>();
        internal readonly List<string> EnvVars = new List<string>();
        internal readonly List<DbcObject> AttributeDefinitions = new List<DbcObject>();

        /// <summary>
        /// Reads "BU_: A B" (nodes), "BO_ 100 Name: 8 A" (frames), "EV_ Name: ..." (environment
        /// variables) and "BA_DEF_ ... \"Name\" ..." (attribute definitions); other lines are
        /// skipped.
        /// </summary>
        public DbcDatabase(string oFilePath, ApplicationChannel oApplicationChannel)
        {
            Name = Path.GetFileNameWithoutExtension(oFilePath);
            ApplicationChannel = oApplicationChannel;

            foreach (string oLine in File.ReadLines(oFilePath))
            {
                string[] oWords = oLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (oWords.Length < 2)
                {
                    continue;
                }

                switch (oWords[0])
                {
                    case "BU_:":
                        for (int nIndex = 1; nIndex < oWords.Length; ++nIndex)
                        {
                            Nodes.Add(new DbcNode(oWords[nIndex], this));
                        }
                        break;
                    case "BO_":
                        FrameOrPDUs.Add(new DbcObject(oWords[2].TrimEnd(':')));
                        break;
                    case "EV_":
                        EnvVars.Add(oWords[1].TrimEnd(':'));
                        break;
                    case "BA_DEF_":
                        AttributeDefinitions.Add(new DbcObject(oLine.Split('"')[1]));
                        break;
                }
            }
        }
    }
}
