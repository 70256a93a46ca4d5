// Stand-in for the host program's database service, which can't be had here. It loads CAN
// database files (.dbc) onto application channels.
namespace Vector.CANalyzer.Database
{
    using System;
    using System.Collections.Generic;
    using Vector.CANalyzer.DatabaseUtils;
    using Vector.COMdbLib;

    /// <summary>
    /// The host's database service.
    /// </summary>
    public interface IDatabase
    {
        event Action DatabaseChanged;

        void AddDBLibManager(DBLibManager oDBLibManager);

        void RemoveDBLibManager(DBLibManager oDBLibManager);
    }

    /// <summary>
    /// Keeps the loaded databases and the registered managers, and raises DatabaseChanged after
    /// each load.
    /// </summary>
    public class DatabaseService : IDatabase
    {
        public event Action DatabaseChanged;

        internal readonly List<DbcDatabase> Databases = new List<DbcDatabase>();

        public readonly List<DBLibManager> DBLibManagers = new List<DBLibManager>();

        public void AddDBLibManager(DBLibManager oDBLibManager)
        {
            DBLibManagers.Add(oDBLibManager);
        }

        public void RemoveDBLibManager(DBLibManager oDBLibManager)
        {
            DBLibManagers.Remove(oDBLibManager);
        }

        public void Load(string oFilePath, ApplicationChannel oApplicationChannel)
        {
            Databases.Add(new DbcDatabase(oFilePath, oApplicationChannel));

            Action oHandler = DatabaseChanged;
            if (oHandler != null) oHandler();
        }
    }
}
