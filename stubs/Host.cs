// Stand-in for the host program's library: the services it hands to the node layer
// configuration. The host program itself can't be had here.
namespace Vector.CANalyzer
{
    public interface IFileChangeManager
    {
    }

    public interface IFileSynchronization
    {
    }

    public interface IWriteWindow
    {
    }

    public interface IUsedFiles
    {
    }

    /// <summary>
    /// The file services and the write window that the host passes in; the node layer
    /// configuration only hands them on.
    /// </summary>
    public class HostServices : IFileChangeManager, IFileSynchronization, IWriteWindow, IUsedFiles
    {
    }

    /// <summary>
    /// One database loaded by the host.
    /// </summary>
    public interface IDatabase
    {
    }

    /// <summary>
    /// A bus type and a channel number; two are equal when both numbers are.
    /// </summary>
    public struct ApplicationChannel
    {
        public readonly int BusType;
        public readonly int Channel;

        public ApplicationChannel(int nBusType, int nChannel)
        {
            BusType = nBusType;
            Channel = nChannel;
        }
    }
}
