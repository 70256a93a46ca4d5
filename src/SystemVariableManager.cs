/*
 * Fronts a writable system-variable manager on behalf of one client handle and keeps its own list
 * of the fully qualified names it has defined. DefineVariable stamps the handle into each
 * definition before forwarding it. The undefine methods forward the name with the same handle. The
 * list changes only when the underlying call returns true. UndefineAllVariables replays that list,
 * so it covers only what this instance defined. Batch start and stop calls are passed straight
 * through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Vector.CANoe.SystemVariables;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public class SystemVariableManager
    {
        private ISystemVariablesManagerWritable moSystemVariableManager;
        private ulong mnNodeLayerSystemVariableClientHandle;
        internal SystemVariableManager(ISystemVariablesManagerWritable oSystemVariableManager, ulong nNodeLayerSystemVariableClientHandle)
        {
            this.moSystemVariableManager = oSystemVariableManager;
            this.mnNodeLayerSystemVariableClientHandle = nNodeLayerSystemVariableClientHandle;
        }
        
        /// <summary>
        /// Shares the underlying manager and handle, but the field initializer gives the copy a
        /// fresh empty name list. As a result, variables defined through the original are not
        /// undefined by the copy's UndefineAllVariables.
        /// </summary>
        internal SystemVariableManager(SystemVariableManager oOther)
        {
            this.moSystemVariableManager = oOther.moSystemVariableManager;
            this.mnNodeLayerSystemVariableClientHandle = oOther.mnNodeLayerSystemVariableClientHandle;
        }

        public void StartDefinitionBatch()
        {
            moSystemVariableManager.StartDefinitionBatch();
        }

        public void StopDefinitionBatch()
        {
            moSystemVariableManager.StopDefinitionBatch();
        }

        public Boolean DefineVariable(SystemVariableDefinition oSystemVariableDefinition)
        {
            // The client field is read-only from C#, so it is set by reflection.
            typeof(SVDefinitionParameter).GetField("Client").SetValue(oSystemVariableDefinition, mnNodeLayerSystemVariableClientHandle);

            if (this.moSystemVariableManager.DefineVariable(oSystemVariableDefinition))
            {
                // A zero handle only writes a debug message; the definition still counts as
                // successful and is recorded.
                if (mnNodeLayerSystemVariableClientHandle == 0)
                {
                    System.Diagnostics.Debug.WriteLine("No NodeLayerSystemVariableClient registered!");
                }

                // Names are appended without a duplicate check, so a name defined twice appears
                // twice, and UndefineVariable's List.Remove drops only one entry.
                this.moDefinedSystemVariableNames.Add(oSystemVariableDefinition.FullyQualifiedName);

                return true;
            }
            else
            {
                return false;
            }
        }

        public Boolean UndefineVariable(String oFullyQualifiedName)
        {
            if (this.moSystemVariableManager.UndefineVariable(oFullyQualifiedName, mnNodeLayerSystemVariableClientHandle))
            {
                this.moDefinedSystemVariableNames.Remove(oFullyQualifiedName);

                return true;
            }
            else
            {
                return false;
            }
        }

        public Boolean UndefineNamespace(String oFullyQualifiedName)
        {
            if (this.moSystemVariableManager.UndefineNamespace(oFullyQualifiedName, mnNodeLayerSystemVariableClientHandle))
            {
                // Matches by the prefix plus "::": undefining "A::B" drops "A::B::x" and
                // "A::B::C::y" from the list but keeps "A::B" itself and "A::BC::z".
                this.moDefinedSystemVariableNames.RemoveAll(oDefinedSystemVariableName => oDefinedSystemVariableName.StartsWith(oFullyQualifiedName + "::"));

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Records successful definitions in the order they were made; exposed read-only through
        /// DefinedSystemVariableNames.
        /// </summary>
        private List<string> moDefinedSystemVariableNames = new List<string>();

        public ReadOnlyCollection<String> DefinedSystemVariableNames
        {
            get
            {
                // The wrapper is a live view over the list, so callers see later defines and
                // undefines without fetching it again.
                return moDefinedSystemVariableNames.AsReadOnly();
            }
        }

        public void UndefineAllVariables()
        {
            // Iterates over a copy because UndefineVariable removes entries from the list, and
            // enumerating the list itself would then throw. Names whose undefine returns false
            // stay in the list.
            List<String> definedSystemVariableNames = new List<String>(this.moDefinedSystemVariableNames);
            
            foreach (String definedSystemVariableName in definedSystemVariableNames)
            {
                UndefineVariable(definedSystemVariableName);
            }
        }

        /// <summary>
        /// Definition type handed to DefineVariable. Each overload takes one value shape (int,
        /// long, double, string, enum, or int or double arrays and lists). Each passes the name,
        /// read-only flag, a new Object and the values to SVDefinitionParameter, always with
        /// AnlyzLocalType.SVTYPE_INTEGER.
        /// </summary>
        public class SystemVariableDefinition : SVDefinitionParameter
        {
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<int> nMinValue, System.Nullable<int> nInitialValue, System.Nullable<int> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<long> nMinValue, System.Nullable<long> nInitialValue, System.Nullable<long> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<double> nMinValue, System.Nullable<double> nInitialValue, System.Nullable<double> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, String oInitialValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), oInitialValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, Enum nMinValue, Enum nInitialValue, Enum nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<double> nMinValue, double[] nInitialValue, System.Nullable<double> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<double> nMinValue, List<double> nInitialValue, System.Nullable<double> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<int> nMinValue, int[] nInitialValue, System.Nullable<int> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
            public SystemVariableDefinition(String oFullyQualifiedName, Boolean bReadOnly, System.Nullable<int> nMinValue, List<int> nInitialValue, System.Nullable<int> nMaxValue)
                : base(oFullyQualifiedName, AnlyzLocalType.SVTYPE_INTEGER, bReadOnly, new Object(), nMinValue, nInitialValue, nMaxValue)
            {
            }
        }
    }
}
