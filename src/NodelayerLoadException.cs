/*
 * Reports a failed node layer load with a file-naming message and, optionally, the underlying
 * error.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{
  using System;

  public class NodelayerLoadException : Exception
  {
    internal NodelayerLoadException(string message)
      : base(message)
    {
    }

    internal NodelayerLoadException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}
