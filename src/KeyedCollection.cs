/*
 * Extends the framework keyed collection with a link to an owning parameter holder, a read-only
 * view built once at construction, and Attached/Detached events. Insertion stores the item, gives
 * it the read-only view as ParentCollection if it has none yet, and then raises Attached. Removal
 * runs BeforeRemoveItem, removes the item, runs AfterRemoveItemBeforeRaiseDetached, raises
 * Detached and finally calls AfterRemoveItemAndRaiseDetached, which by default clears
 * ParentCollection. Derived classes change these steps by overriding the hooks. The
 * self-referencing type parameters let the events pass the concrete collection type.
 */
using System.Collections.Generic;
using System;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;

namespace Vector.CANoe.NodeLayer.Configuration
{
    public abstract class KeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value>
        : System.Collections.ObjectModel.KeyedCollection<T_Key, T_Value>, IParentParameterHolder
        where T_ReadOnlyKeyedCollection : ReadOnlyKeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value>
        where T_KeyedCollection : KeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value>
        where T_Value : ParentCollectionRetrieval, IKeyed<T_Key>
    {
        public delegate void AttachedDetachedHandler(T_KeyedCollection oKeyedCollection, T_Value oValue);

        private AttachedDetachedHandler mAttached;
        private AttachedDetachedHandler mDetached;
        /// <summary>
        /// Owner of this collection. It may be null, and then Namespace falls back to an unattached
        /// root.
        /// </summary>
        private ParameterHolder mParentParameterHolder;
        private T_ReadOnlyKeyedCollection mReadOnlyKeyedCollection;

        protected abstract T_ReadOnlyKeyedCollection GetNewReadOnlyKeyedCollection();

        internal KeyedCollection(ParameterHolder oParameterHolder)
        {
            mParentParameterHolder = oParameterHolder;

            // This is called from the base constructor, so the derived override runs before the
            // derived constructor body. It must not rely on fields that body sets, such as
            // NodeLayers.ParentApplication.
            mReadOnlyKeyedCollection = GetNewReadOnlyKeyedCollection();
        }

        #region IParentParameterHolder members

        public ParameterHolder ParentParameterHolder
        {
            get { return mParentParameterHolder; }
        }

        public Namespace Namespace
        {
            get
            {
                if (mParentParameterHolder != null)
                {
                    return mParentParameterHolder.Namespace;
                }
                else
                {
                    // Each call builds a fresh single-element namespace, so a caller can change it
                    // without affecting others.
                    return new Namespace(Namespace.UnattachedRoot);
                }
            }
        }

        #endregion

        public T_ReadOnlyKeyedCollection ReadOnlyKeyedCollection
        {
            get { return mReadOnlyKeyedCollection; }
        }

        #region Override KeyedCollection

        /// <summary>
        /// By default the key is the item's own Key; ECUNodes replaces this with a composite key.
        /// </summary>
        protected override T_Key GetKeyForItem(T_Value oValue)
        {
            return oValue.Key;
        }

        public event AttachedDetachedHandler Attached
        {
            add
            {
                AttachedDetachedHandler oAttached;

                AttachedDetachedHandler oTempAttached = mAttached;

                // Lock-free update: the handler is combined with the value last read, and the loop
                // retries when another thread replaced the delegate in between, so no concurrent
                // subscription is lost.
                do
                {
                    oAttached = oTempAttached;
                    oTempAttached = System.Threading.Interlocked.CompareExchange<AttachedDetachedHandler>(ref mAttached
                       , (AttachedDetachedHandler)System.Delegate.Combine(oAttached, value)
                       , oAttached);
                } while (oTempAttached != oAttached);
            }
            remove
            {
                AttachedDetachedHandler oAttached;

                AttachedDetachedHandler oTempAttached = mAttached;

                // Same retry loop with Delegate.Remove. Removing a handler that was never added
                // leaves the list unchanged.
                do
                {
                    oAttached = oTempAttached;
                    oTempAttached = System.Threading.Interlocked.CompareExchange<AttachedDetachedHandler>(ref mAttached
                       , (AttachedDetachedHandler)System.Delegate.Remove(oAttached, value)
                       , oAttached);
                } while (oTempAttached != oAttached);
            }
        }

        private void RaiseAttached(T_KeyedCollection oKeyedCollection, T_Value oValue)
        {
            // The delegate is copied to a local so a concurrent unsubscribe cannot make the field
            // null between the check and the call.
            AttachedDetachedHandler oAttached = mAttached;

            if (oAttached != null)
            {
                oAttached(oKeyedCollection, oValue);
            }
        }

        public event AttachedDetachedHandler Detached
        {
            add
            {
                AttachedDetachedHandler oDetached;

                AttachedDetachedHandler oTempDetached = mDetached;

                // Same compare-and-swap pattern as the Attached accessors.
                do
                {
                    oDetached = oTempDetached;
                    oTempDetached = System.Threading.Interlocked.CompareExchange<AttachedDetachedHandler>(ref mDetached
                       , (AttachedDetachedHandler)System.Delegate.Combine(oDetached, value)
                       , oDetached);
                } while (oTempDetached != oDetached);
            }
            remove
            {
                AttachedDetachedHandler oDetached;

                AttachedDetachedHandler oTempDetached = mDetached;

                do
                {
                    oDetached = oTempDetached;
                    oTempDetached = System.Threading.Interlocked.CompareExchange<AttachedDetachedHandler>(ref mDetached
                       , (AttachedDetachedHandler)System.Delegate.Remove(oDetached, value)
                       , oDetached);
                } while (oTempDetached != oDetached);
            }
        }

        private void RaiseDetached(T_KeyedCollection oKeyedCollection, T_Value oValue)
        {
            AttachedDetachedHandler oDetached = mDetached;
            if (oDetached != null)
            {
                oDetached(oKeyedCollection, oValue);
            }
        }

        protected virtual void AfterInsertItemBeforeRaiseAttached(T_Value oValue)
        {
            // An item that already has a ParentCollection keeps it. An item held by two
            // collections therefore stays linked to whichever collection set it first.
            if (oValue.ParentCollection == null)
            {
                oValue.ParentCollection = ReadOnlyKeyedCollection;
            }
        }

        protected override void InsertItem(int nIndex, T_Value oValue)
        {
            base.InsertItem(nIndex, oValue);

            AfterInsertItemBeforeRaiseAttached(oValue);

            RaiseAttached((T_KeyedCollection)this, oValue);
        }

        protected virtual void BeforeRemoveItem(T_Value oValue)
        {
            // empty
        }

        protected override void RemoveItem(int nIndex)
        {
            // The item is read before removal so the hooks and the Detached handlers still receive
            // it.
            T_Value oValue = this[nIndex];

            BeforeRemoveItem(oValue);

            base.RemoveItem(nIndex);

            AfterRemoveItemBeforeRaiseDetached(oValue);

            RaiseDetached((T_KeyedCollection)this, oValue);

            AfterRemoveItemAndRaiseDetached(oValue);
        }

        protected virtual void AfterRemoveItemBeforeRaiseDetached(T_Value oValue)
        {
            // empty
        }

        protected virtual void AfterRemoveItemAndRaiseDetached(T_Value oValue)
        {
            // This runs after the Detached handlers, so they can still see which collection the
            // item belonged to.
            oValue.ParentCollection = null;
        }

        protected override void ClearItems()
        {
            // With the default threshold, the lookup dictionary exists once an item has been
            // added, so null means there is nothing to clear.
            if (Dictionary == null)
                return;

            // The values are copied first because each Remove changes the dictionary. Removing
            // items one by one sends every item through the hooks and the Detached event instead
            // of clearing them silently.
            List<T_Value> oValueList = new List<T_Value>(Dictionary.Values);

            foreach (T_Value oValue in oValueList)
            {
                Remove(oValue);
            }
        }

        #endregion
    }
}
