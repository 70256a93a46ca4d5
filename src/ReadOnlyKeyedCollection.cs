namespace Vector.CANoe.NodeLayer.Configuration
{
  using System.Collections.ObjectModel;

  /// <summary>
  /// Readonly Collection of T_Value which is indexed by T_Key
  /// </summary>
  public class ReadOnlyKeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value> :
    ReadOnlyCollection<T_Value>, IParentParameterHolder
      where T_ReadOnlyKeyedCollection : ReadOnlyKeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value>
      where T_KeyedCollection : KeyedCollection<T_ReadOnlyKeyedCollection, T_KeyedCollection, T_Key, T_Value>
      where T_Value : ParentCollectionRetrieval, IKeyed<T_Key>
  {
    /// <summary>
    /// Signature definition.
    /// </summary>
    /// <param name="oCollection">Collection instance.</param>
    /// <param name="oValue">Value instance.</param>
    public delegate void AttachedDetachedHandler(T_ReadOnlyKeyedCollection oCollection, T_Value oValue);

    /// <summary>
    /// Occurs after a value has been added to the KeyedCollection
    /// </summary>
    public event AttachedDetachedHandler Attached
    {
      add
      {
        // Forwards from the inner collection only while this wrapper has handlers. This keeps an
        // idle wrapper from being held by an inner subscription.
        if (mAttached == null)
        {
          this.mKeyedCollection.Attached += RaiseAttached;
        }
        this.mAttached += value;
      }
      remove
      {
        this.mAttached -= value;
        if (mAttached == null)
        {
          this.mKeyedCollection.Attached -= RaiseAttached;
        }
      }
    }
    /// <summary>
    /// Occurs after a value has been added to the KeyedCollection
    /// </summary>
    private event AttachedDetachedHandler mAttached;

    private void RaiseAttached(T_ReadOnlyKeyedCollection oReadOnlyKeyedCollection, T_Value oValue)
    {
      AttachedDetachedHandler handler = this.mAttached;
      if (handler != null)
      {
        handler(oReadOnlyKeyedCollection, oValue);
      }
    }

    /// <summary>
    /// Adapts the inner collection's signature so subscribers see this read-only wrapper as the
    /// sender instead of the writable collection.
    /// </summary>
    private void RaiseAttached(T_KeyedCollection oKeyedCollection, T_Value oValue)
    {
      this.RaiseAttached((T_ReadOnlyKeyedCollection)this, oValue);
    }

    /// <summary>
    /// Occurs after a value has been removed from the KeyedCollection
    /// </summary>
    public event AttachedDetachedHandler Detached
    {
      add
      {
        if (mDetached == null)
        {
          this.mKeyedCollection.Detached += this.RaiseDetached;
        }
        this.mDetached += value;
      }
      remove
      {
        this.mDetached -= value;
        if (mDetached == null)
        {
          this.mKeyedCollection.Detached -= this.RaiseDetached;
        }
      }
    }

    /// <summary>
    /// Occurs after a value has been removed from the KeyedCollection
    /// </summary>
    private event AttachedDetachedHandler mDetached;

    /// <summary>
    /// Occurs after a value has been removed from the KeyedCollection
    /// </summary>
    private void RaiseDetached(T_ReadOnlyKeyedCollection oReadOnlyKeyedCollection, T_Value oValue)
    {
      AttachedDetachedHandler handler = this.mDetached;
      if (handler != null)
      {
        handler(oReadOnlyKeyedCollection, oValue);
      }
    }

    /// <summary>
    /// Same adaptation as for Attached. The wrapper is passed as the sender.
    /// </summary>
    private void RaiseDetached(T_KeyedCollection oKeyedCollection, T_Value oValue)
    {
      this.RaiseDetached((T_ReadOnlyKeyedCollection)this, oValue);
    }

    /// <summary>
    /// Constructor 
    /// </summary>
    public ReadOnlyKeyedCollection(T_KeyedCollection rKeyedCollection)
    : base(rKeyedCollection)
    {
      this.mKeyedCollection = rKeyedCollection;
    }

    /// <summary>
    /// Get the T_Value from the collection with the given key
    /// </summary>
    /// <param name="oKey">Key to find value</param>
    /// <returns>Found value</returns>
    public T_Value this[T_Key oKey]
    {
      get
      {
        return this.mKeyedCollection[oKey];
      }
    }

    /// <summary>
    /// Removes the forwarding handlers if they are still attached. Removing a handler that was
    /// never added has no effect.
    /// </summary>
    ~ReadOnlyKeyedCollection()
    {
      this.mKeyedCollection.Attached -= RaiseAttached;
      this.mKeyedCollection.Detached -= RaiseDetached;
    }

    public ParameterHolder ParentParameterHolder
    {
      get { return this.mKeyedCollection.ParentParameterHolder; }
    }

    public Parameter.Namespace Namespace
    {
      get { return this.mKeyedCollection.Namespace; }
    }

    protected T_KeyedCollection mKeyedCollection;
  }
}
