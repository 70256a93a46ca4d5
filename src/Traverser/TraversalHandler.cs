/*
 * One callback shape for both holder and parameter visits, carrying a before flag, depth and
 * index.
 */
using System;

using Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace Vector.CANoe.NodeLayer.Configuration.Traverser
{
    public delegate Boolean TraversalHandler(ParameterHolder oParameterHolder, Parameter.Base oParameter, Boolean bBefore, UInt16 nDepth, UInt16 nIndex);
}
