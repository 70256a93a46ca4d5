/*
 * Adapts a single TraversalHandler to Basic, so a traversal can be driven by a lambda instead of a
 * subclass.
 */
using System;

using Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace Vector.CANoe.NodeLayer.Configuration.Traverser
{
    internal class Delegate : Basic
    {
        private TraversalHandler moHandler;

        public Delegate(TraversalHandler oHandler)
        {
            moHandler = oHandler;
        }

        public override bool BeforeSubmerge(ParameterHolder oParameterHolder)
        {
            return moHandler(oParameterHolder, null, true, Depth, Index);
        }
        public override bool AfterSubmerge(ParameterHolder oParameterHolder)
        {
            return moHandler(oParameterHolder, null, false, Depth, Index);
        }
        /// <summary>
        /// Operation passes a null holder and the holder callbacks pass a null parameter, so the
        /// handler tells visits apart by which argument is null and then by bBefore.
        /// </summary>
        public override bool Operation(Parameter.Base oParameter)
        {
            return moHandler(null, oParameter, false, Depth, Index);
        }
    }
}
