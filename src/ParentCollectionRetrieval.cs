/*
 * Base for collection items that records which collection owns them; only code in this assembly
 * can set that owner, as the keyed collections do on insert and removal.
 */
namespace Vector.CANoe.NodeLayer.Configuration
{



    public class ParentCollectionRetrieval
    {
        private IParentParameterHolder mParentCollection;

        public IParentParameterHolder ParentCollection
        {
            get { return mParentCollection; }
            internal set { mParentCollection = value; }
        }

        public ParentCollectionRetrieval()
        {
        }
    }
}
