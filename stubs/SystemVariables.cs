// Stand-in for the host program's system variable library, which can't be had here.
namespace Vector.CANoe.SystemVariables
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum AnlyzLocalType
    {
        SVTYPE_INTEGER
    }

    /// <summary>
    /// The definition of one system variable. Client is set by the one who defines it.
    /// </summary>
    public class SVDefinitionParameter
    {
        public readonly ulong Client;

        public string FullyQualifiedName { get; private set; }

        public SVDefinitionParameter(string oFullyQualifiedName, AnlyzLocalType eType, bool bReadOnly, object oTag, object oMinValue, object oInitialValue, object oMaxValue)
        {
            FullyQualifiedName = oFullyQualifiedName;
        }

        public SVDefinitionParameter(string oFullyQualifiedName, AnlyzLocalType eType, bool bReadOnly, object oTag, string oInitialValue)
            : this(oFullyQualifiedName, eType, bReadOnly, oTag, null, oInitialValue, null)
        {
        }
    }

    public interface ISystemVariablesManagerWritable
    {
        void StartDefinitionBatch();

        void StopDefinitionBatch();

        bool DefineVariable(SVDefinitionParameter oDefinition);

        bool UndefineVariable(string oFullyQualifiedName, ulong nClient);

        bool UndefineNamespace(string oFullyQualifiedName, ulong nClient);
    }

    /// <summary>
    /// Keeps each defined name with the client that defined it. A client removes only its own
    /// names.
    /// </summary>
    public class SystemVariablesManager : ISystemVariablesManagerWritable
    {
        private Dictionary<string, ulong> moVariables = new Dictionary<string, ulong>();

        public IReadOnlyDictionary<string, ulong> Variables
        {
            get
            {
                return moVariables;
            }
        }

        /// <summary>
        /// Definitions take effect at once, so a batch changes nothing.
        /// </summary>
        public void StartDefinitionBatch()
        {
        }

        public void StopDefinitionBatch()
        {
        }

        public bool DefineVariable(SVDefinitionParameter oDefinition)
        {
            return moVariables.TryAdd(oDefinition.FullyQualifiedName, oDefinition.Client);
        }

        public bool UndefineVariable(string oFullyQualifiedName, ulong nClient)
        {
            ulong nOwner;
            return moVariables.TryGetValue(oFullyQualifiedName, out nOwner) && nOwner == nClient && moVariables.Remove(oFullyQualifiedName);
        }

        public bool UndefineNamespace(string oFullyQualifiedName, ulong nClient)
        {
            List<string> oNames = moVariables.Keys.Where(oName => oName.StartsWith(oFullyQualifiedName + "::") && moVariables[oName] == nClient).ToList();
            foreach (string oName in oNames)
            {
                moVariables.Remove(oName);
            }
            return oNames.Count > 0;
        }
    }
}
