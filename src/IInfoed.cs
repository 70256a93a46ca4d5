/*
 * Declares a read-only string property named Info for implementers to expose.
 */
using System;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface IInfoed
    {
        String Info
        {
            get;
        }
    }
}
