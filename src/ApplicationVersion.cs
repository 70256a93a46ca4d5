/*
 * RequiredVersionAttribute marks a configuration class with a minimum Major.Minor SP application
 * version. Fits compares it against an ApplicationVersion, a plain holder of the running version.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{
  using System;

  [AttributeUsage(AttributeTargets.Class)]
  public class RequiredVersionAttribute : Attribute
  {
    public short Major { get; private set; }
    public short Minor { get; private set; }
    public short SP { get; private set; }

    public RequiredVersionAttribute(short major, short minor, short sp)
    {
      this.Major = major;
      this.Minor = minor;
      this.SP = sp;
    }

    /// <summary>
    /// Compares Major, then Minor, then SP, deciding at the first differing component; equal
    /// versions fit. Example: required 11.2 fits application 12.0 at Major, while required 12.1
    /// fails application 12.0 SP5 at Minor.
    /// </summary>
    internal bool Fits(ApplicationVersion version)
    {
      if(Major > version.Major)
      {
        return false;
      }
      if(Major < version.Major)
      {
        return true;
      }
      if(Minor > version.Minor)
      {
        return false;
      }
      if(Minor < version.Minor)
      {
        return true;
      }
      if(SP > version.SP)
      {
        return false;
      }
      return true;
    }
  }

  internal class ApplicationVersion
  {
    public short Major { get; private set; }
    public short Minor { get; private set; }
    public short SP { get; private set; }

    public ApplicationVersion(short major, short minor, short sp)
    {
      this.Major = major;
      this.Minor = minor;
      this.SP = sp;
    }
  }
}
