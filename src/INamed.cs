/*
 * Declares a read-only string Name property for implementers to expose.
 */
using System;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface INamed
    {
        String Name
        {
            get;
        }
    }
}
