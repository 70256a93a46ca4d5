/*
 * Base class for a walk over parameter holders: a subclass gets a callback before and after
 * descending into a ParameterHolder, plus one per parameter, each returning Boolean. Depth and
 * Index start at zero, are readable by anyone, and can be changed only from inside this assembly.
 */
using System;
using System.Security;

using Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace Vector.CANoe.NodeLayer.Configuration.Traverser
{
    public abstract class Basic
    {
        public Basic()
        {
            mnDepth = 0;
            mnIndex = 0;
        }

        public UInt16 Depth
        {
            get
            {
                return mnDepth;
            }
            internal set
            {
                mnDepth = value;
            }
        }
        public UInt16 Index
        {
            get
            {
                return mnIndex;
            }
            internal set
            {
                mnIndex = value;
            }
        }

        public abstract Boolean BeforeSubmerge(ParameterHolder oParameterHolder);
        public abstract Boolean AfterSubmerge(ParameterHolder oParameterHolder);
        public abstract Boolean Operation(Parameter.Base oParameter);

        private UInt16 mnDepth;
        private UInt16 mnIndex;
    }
}
