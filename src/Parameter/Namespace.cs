/*
 * Represents a qualified name as a list of elements split on "::". A first element equal to the
 * node-layer, network, node or ECU root marker makes the name absolute. The positions after the
 * root hold the layer name and the names of the objects below it, and the remaining elements form
 * the variable part that VariablePartClone returns. For example, "##Node##::L1::CAN1::Door::Speed"
 * yields layer L1, network CAN1, node Door and variable part "Speed".
 */
using System.Collections.Generic;
using System.Linq;

namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    public class Namespace
    {
        public const string RootPrefix = "##";
        public const string RootPostfix = "##";

        public const string NodeLayerRoot = RootPrefix + "NodeLayer" + RootPostfix;
        public const string NetworkRoot = RootPrefix + "Network" + RootPostfix;
        public const string NodeRoot = RootPrefix + "Node" + RootPostfix;
        public const string ECURoot = RootPrefix + "ECU" + RootPostfix;

        /// <summary>
        /// This marker is not among the roots IsAbsPath accepts, so a namespace starting with it
        /// counts as relative.
        /// </summary>
        public const string UnattachedRoot = RootPrefix + "Unattached" + RootPostfix;

        public const string Seperator = "::";

        public static List<string> Split(string oFullyQualifiedName)
        {
            // Empty pieces are dropped, so "a::::b" and "::a::b::" both give [a, b], and an empty
            // string gives an empty list.
            return oFullyQualifiedName.Split(new string[] { Seperator }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static string Join(List<string> oSplittedNamespace)
        {
            return Join(oSplittedNamespace, 0);
        }

        public static string Join(List<string> oSplittedNamespace, int nNumerToSkip)
        {
            // With a positive count the first elements are left out. For example, skipping 1 from
            // [##ECU##, L1, Gw] gives "L1::Gw".
            if (nNumerToSkip == 0) return string.Join(Seperator, oSplittedNamespace);
            if (nNumerToSkip > 0) return string.Join(Seperator, oSplittedNamespace.Skip(nNumerToSkip));
            return string.Join(Seperator, oSplittedNamespace.Take(oSplittedNamespace.Count - nNumerToSkip));
        }

        private List<string> moSplittedNamespaceName;

        public Namespace(Namespace oNamespace)
            : this(oNamespace, (string[])null)
        {
        }
        public Namespace(params string[] oNamespaceElementList)
            : this((Namespace)null, oNamespaceElementList)
        {

        }

        public Namespace(Namespace oNamespace, params string[] oNamespaceElementList)
        {

            if (oNamespace != null)
            {
                // The element list is copied, so the new instance can change without affecting the
                // source.
                moSplittedNamespaceName = new List<string>(oNamespace.moSplittedNamespaceName);
            }
            else
            {
                moSplittedNamespaceName = new List<string>();
            }

            if (oNamespaceElementList != null)
            {
                foreach (string oNamespaceElement in oNamespaceElementList)
                {
                    // Each argument is split again, so passing "A::B" adds two elements.
                    moSplittedNamespaceName.AddRange(Split(oNamespaceElement));
                }

            }

        }

        public string NodeLayerName
        {
            get
            {

                // Every absolute kind keeps the layer name at index 1. The ElementCount checks in
                // the Is properties ensure that the index exists.
                if (IsNodeLayerName || IsNetworkName || IsNodeName || IsECUName)
                {
                    return moSplittedNamespaceName[1];
                }
                else
                {
                    return null;
                }
            }

        }

        public string NetworkName
        {
            get
            {
                // Network and node names share the layout root, layer, network, so the network
                // name is at index 2 for both.
                if (IsNetworkName || IsNodeName)
                {
                    return moSplittedNamespaceName[2];
                }
                else
                {
                    return null;
                }
            }

        }

        public string NodeName
        {
            get
            {
                if (IsNodeName)
                {
                    return moSplittedNamespaceName[3];
                }
                else
                {
                    return null;
                }
            }

        }

        public string ECUName
        {
            get
            {
                // ECU names have no network level, so the ECU name takes index 2, the slot a
                // network name uses.
                if (IsECUName)
                {
                    return moSplittedNamespaceName[2];
                }
                else
                {
                    return null;
                }
            }

        }

        public bool IsNodeLayerName
        {
            get
            {
                // More than one element is required, so "##NodeLayer##" alone is absolute but is
                // not a node-layer name. The other Is properties likewise require their last named
                // element to exist.
                return (IsAbsPath && moSplittedNamespaceName[0] == NodeLayerRoot && ElementCount > 1);
            }
        }

        public bool IsNetworkName
        {
            get
            {
                return (IsAbsPath && moSplittedNamespaceName[0] == NetworkRoot && ElementCount > 2);
            }
        }

        public bool IsNodeName
        {
            get
            {
                return (IsAbsPath && moSplittedNamespaceName[0] == NodeRoot && ElementCount > 3);
            }
        }

        public bool IsECUName
        {
            get
            {
                return (IsAbsPath && moSplittedNamespaceName[0] == ECURoot && ElementCount > 2);
            }
        }

        public Namespace VariablePartClone()
        {
            // The skip counts follow the layout: root and layer for a layer name, one more for a
            // network or ECU, and two more for a node. At the minimum length the result is empty.
            if (IsNodeLayerName)
            {
                return this.Clone(2);
            }
            else if (IsNetworkName || IsECUName)
            {
                return this.Clone(3);
            }
            else if (IsNodeName)
            {
                return this.Clone(4);
            }
            else
            {
                // A relative name comes back as the same instance, not as a copy.
                return this;
            }
        }

        public bool IsAbsPath
        {
            get
            {
                if (moSplittedNamespaceName.Count > 0)
                {
                    switch (moSplittedNamespaceName[0])
                    {
                        case (NodeLayerRoot):
                        case (NetworkRoot):
                        case (NodeRoot):
                        case (ECURoot):
                            return true;
                    }
                }

                return false;
            }
        }

        public string this[int nIndex]
        {
            get
            {
                return moSplittedNamespaceName[nIndex];
            }
            internal set
            {
                // Lets code in this assembly replace one element; NodeLayer.Namespace uses it to
                // set the root.
                moSplittedNamespaceName[nIndex] = value;
            }

        }
        public int ElementCount
        {

            get
            {
                return moSplittedNamespaceName.Count;
            }
        }

        public Namespace Clone(int nElementCountToSkip)
        {
            if (nElementCountToSkip == 0)
            {
                return new Namespace(this);
            }
            else if (nElementCountToSkip > 0)
            {
                // The remaining elements go through the params constructor, which splits each of
                // them again.
                return new Namespace(moSplittedNamespaceName.Skip(nElementCountToSkip).ToArray());
            }
            else
            {
                return new Namespace(moSplittedNamespaceName.Take(moSplittedNamespaceName.Count - nElementCountToSkip).ToArray());
            }

        }

        public override string ToString()
        {
            return Join(moSplittedNamespaceName);
        }

        public static Namespace operator +(Namespace oNamespace, string oNamespaceElement)
        {
            // The collection initializer appends to the copied list without splitting. Unlike in
            // the constructors, an element containing "::" therefore stays one element here.
            return new Namespace(oNamespace) { moSplittedNamespaceName = { oNamespaceElement } };
        }

        public static implicit operator bool(Namespace oNamespace)
        {
            // True for any non-empty namespace, so a name that VariablePartClone reduces to
            // nothing tests false.
            return oNamespace.moSplittedNamespaceName.Count != 0;
        }

        public static implicit operator string(Namespace oNamespace)
        {
            return oNamespace.ToString();
        }
    }
}
