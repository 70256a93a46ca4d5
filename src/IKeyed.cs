/*
 * Declares a read-only Key property whose type the implementer chooses.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{
    public interface IKeyed<T_Key>
    {
        T_Key Key
        {
            get;
        }
    }
}
