using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    /// <summary>This class implements a parameter group as part of a configuration</summary>
    public class Group: ParameterHolder
    {
        /// <summary>Will create a group containing a single parameter with given name and a <see cref="Parameter.Base"/> as only content</summary>
        /// <param name="oName">Name of the group</param>
        /// <param name="oParameter">The single content of the group</param>
        public Group(string oName, Parameter.Base oParameter) : this(oName, oParameter, null) { }
        /// <summary>Will create a group containing a single parameter with given name, info text and a <see cref="Parameter.Base"/> as only content</summary>
        /// <param name="oName">Name of the group</param>
        /// <param name="oParameter">The single content of the group</param>
        /// <param name="oInfo">Info Text of the group</param>
        public Group(string oName, Parameter.Base oParameter, string oInfo): base(oName, oInfo)
        {
            Util.ThrowArgumentNullExceptionIfNull(oParameter, "oParameter");
            this.Parameters.Add(oParameter);
        }

        /// <summary>The <see cref="ReadOnlyGroups"/> that contains the current group.</summary>
        public Group ParentGroup
        {
            get
            {
                return ParentParameterHolder as Group;
            }
        }

        /// <summary>
        /// Removes this group from its collection if it holds neither parameters nor subgroups,
        /// then walks up to the topmost group, so parents left empty are removed as well.
        /// </summary>
        internal void RemoveEmptyGroups()
        {
            Group oParentGroup = ParentGroup;
            if (!HasParameters && !HasParameterGroups && ParentCollection != null)
            {
                ((Groups)ParentCollection).Remove(this);
            }
            if (oParentGroup != null)
            {
                oParentGroup.RemoveEmptyGroups();
            }
        }
        
        /// <summary>Will create a group containing another group with given name and a <see cref="Parameter.Group"/> as only content</summary>
        /// <param name="oName">Name of the group</param>
        /// <param name="oParameterGroup">The single content of the group</param>
        public Group(string oName, Group oParameterGroup) : this(oName, oParameterGroup, null) { }

        /// <summary>Will create a group containing another group with given name, info text and a <see cref="Parameter.Group"/> as only content</summary>
        /// <param name="oName">Name of the group</param>
        /// <param name="oParameterGroup">The single content of the group</param>
        /// <param name="oInfo">Info Text of the group</param>
        public Group(string oName, Group oParameterGroup, string oInfo) : base(oName, oInfo)
        {
            Util.ThrowArgumentNullExceptionIfNull(oParameterGroup, "oParameterGroup");
            ParameterGroups.Add(oParameterGroup);
        }
        
        internal Group(string oName, string oInfo) : base(oName, oInfo) { }
    }

    /// <summary>This class implements a read only container for <see cref="Group"/> elements</summary>.
    public class ReadOnlyGroups : ReadOnlyKeyedCollection<ReadOnlyGroups, Groups, string, Parameter.Group>
    {
        internal ReadOnlyGroups(Groups oParameterGroups): base(oParameterGroups) {}
    }

    /// <summary>This class implements the container for <see cref="Group"/> elements</summary>.
    public class Groups : KeyedCollection<ReadOnlyGroups, Groups, string, Parameter.Group>
    {
        internal Groups(ParameterHolder oParameterHolder) : base(oParameterHolder) { }

        protected override ReadOnlyGroups GetNewReadOnlyKeyedCollection()
        {
            return new ReadOnlyGroups(this);
        }

        protected override void AfterInsertItemBeforeRaiseAttached(Parameter.Group oGroup)
        {
            // An item that already has a parent collection keeps it, so adding the same group or
            // parameter to a second collection does not move its recorded owner.
            if (oGroup.ParentCollection == null)
            {
                oGroup.ParentCollection = this;
            }
        }

        public static implicit operator ReadOnlyGroups(Groups oParameterGroups)
        {
            return oParameterGroups.ReadOnlyKeyedCollection;
        }
    }

    /// <summary>This class implements a read only container for <see cref="Base"/> elements</summary>.
    public class ReadOnlyParameters : ReadOnlyKeyedCollection<ReadOnlyParameters, Parameters, string, Parameter.Base>
    {
        internal ReadOnlyParameters(Parameters oParameters) : base(oParameters) { }
    }
    
    /// <summary>This class implements the container for <see cref="Base"/> elements</summary>.
    public class Parameters : KeyedCollection<ReadOnlyParameters, Parameters, string, Parameter.Base>
    {
        internal Parameters(ParameterHolder oParameterHolder) : base(oParameterHolder) { }
        
        protected override ReadOnlyParameters GetNewReadOnlyKeyedCollection()
        {
            return new ReadOnlyParameters(this);
        }

        protected override void AfterInsertItemBeforeRaiseAttached(Base oParameter)
        {
            if (oParameter.ParentCollection == null)
            {
                oParameter.ParentCollection = this;
            }
        }

        /// <summary>
        /// Runs after the parameter is removed, so an owning group left empty is removed.
        /// </summary>
        protected override void AfterRemoveItemBeforeRaiseDetached(Base oParameter)
        {
            if (ParentParameterHolder is Group)
            {
                ((Group)ParentParameterHolder).RemoveEmptyGroups();
            }
        }

        public static implicit operator ReadOnlyParameters(Parameters oParameters)
        {
            return oParameters.ReadOnlyKeyedCollection;
        }
    }

    /// <summary>This class contains the common base for all different implementations of parameters.</summary>
    /// <remarks>This class is abstract. Use one of the generic Base implementations.</remarks>
    public abstract class Base: ParentCollectionRetrieval, INamed, IKeyed<string>, IInfoed
    {
        private string mName;
        private bool mReadOnly;
        private string mInfo;
        private bool mLegacy;
        private bool mMakePersistent = false;

        public object Tag;

        protected Base(Base oOther)
        {
            Util.ThrowArgumentNullExceptionIfNull(oOther, "oOther");

            mName = oOther.mName;
            mInfo = oOther.mInfo;
            mReadOnly = oOther.mReadOnly;
            mLegacy = oOther.mLegacy;
            mMakePersistent = oOther.mMakePersistent;
        }

        /// <summary>
        /// Names are keys in the keyed collections, so null and empty names are rejected. New
        /// parameters start non-legacy and not persistent.
        /// </summary>
        protected Base(string oName, bool bReadOnly, string oInfo)
        {
            Util.ThrowArgumentNullExceptionIfNull(oName, "oName");
            if (oName == "")
            {
                throw new System.ArgumentException("Name must not be an empty String", "oName");
            }
            mName = oName;
            mInfo = oInfo;

            mReadOnly = bReadOnly;

            mLegacy = false;
            mMakePersistent = false;
        }

        /// <summary>
        /// Returns true if the current value of the parameter corresponds to the default value
        /// </summary>
        public virtual bool IsValueEqualDefault
        {
            get
            {
                return IsValueEqual(DefaultObject);
            }
        }

        /// <summary>
        /// Returns true if the parameter is set to its default value, meaning it does not need to be saved
        /// </summary>
        public virtual bool IsDefault
        {
            get
            {
                return !MakePersistent;
            }
        }

        /// <summary>Name of the Key</summary>
        public virtual string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>Type of the <see cref="Parameter"/></summary>
        public virtual string Type
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public virtual string Key
        {
            get
            {
                return Name;
            }
        }
        public virtual string Info
        {
            get
            {
                return mInfo;
            }
        }
        /// <summary>Specify wether this data record <see cref="Parameter"/> is ReadOnly or not</summary>
        public virtual bool ReadOnly
        {
            get
            {
                return mReadOnly;
            }
        }

        /// <summary>Specify wether this data record <see cref="Parameter"/> is legacy or not</summary>
        public virtual bool Legacy
        {
            get
            {
                return mLegacy;
            }
            internal set
            {
                mLegacy = value;
            }
        }

        public virtual bool MakePersistent
        {
            get
            {
                return mMakePersistent;
            }
            protected set
            {
                mMakePersistent = value;
            }
        }

        public abstract bool IsDefaultEqual(Object oObject);
        public abstract bool IsValueEqual(Object oObject);

        public abstract Base ResetToDefaultValue();
        public abstract Object MinObject
        {
            get;
        }
        public abstract Object DefaultObject
        {
            get;
        }
        public abstract Object MaxObject
        {
           get;
        }
        public abstract Object ValueObject
        {
           get;
           set;
        }
        public abstract bool IsInRange(object oValue);      
    }

    /// <summary>This class implements a generic and abstract base for all different implementations of parameters.</summary>
    /// <typeparam name="T_ParameterValueType">
    /// Generic type of the value holded by the <see cref="Parameter"/>. 
    /// Supports string, byte, int16, uint16, int32, uint32, int64 and uint64.</typeparam>
    /// <remarks>
    /// This class is abstract. Use one of the subclasses that implement the desired value type.
    /// </remarks>
    public abstract class Base<T_ParameterValueType>: Parameter.Base
    {
        private T_ParameterValueType mMin;
        private T_ParameterValueType mDefault;
        private T_ParameterValueType mMax;

        private T_ParameterValueType mValue;

        public delegate void ValueChangedHandler(Base<T_ParameterValueType> oParameter, T_ParameterValueType oOldValue, T_ParameterValueType oNewValue);
        
        private ValueChangedHandler mValueChanged;
        public event ValueChangedHandler ValueChanged
        {
            add
            {
                ValueChangedHandler oOldHandler;
                ValueChangedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mValueChanged;
                    oThatChangedHandler = (ValueChangedHandler)System.Delegate.Combine(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<ValueChangedHandler>(
                    ref mValueChanged, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }

            remove
            {
                ValueChangedHandler oOldHandler;
                ValueChangedHandler oThatChangedHandler;
                do
                {
                    oOldHandler = mValueChanged;
                    oThatChangedHandler = (ValueChangedHandler)System.Delegate.Remove(oOldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<ValueChangedHandler>(
                    ref mValueChanged, oThatChangedHandler, oOldHandler)
                    != oOldHandler);
            }
        }
 

        protected Base(Base<T_ParameterValueType> oOther) : base(oOther)
        {
            mMin = oOther.mMin;
            mDefault = oOther.mDefault;
            mMax = oOther.mMax;
            mValue = oOther.mValue;
        }

        protected Base(string oName, T_ParameterValueType nDefault) : this(oName, nDefault, "") { }

        protected Base(string oName, T_ParameterValueType nMin, T_ParameterValueType nDefault, T_ParameterValueType nMax) : this(oName, nMin, nDefault, nMax, "") { }

        protected Base(string oName, bool bReadOnly, T_ParameterValueType nMin, T_ParameterValueType nDefault, T_ParameterValueType nMax) : this(oName, bReadOnly, nMin, nDefault, nMax, "") { }

        /// <summary>
        /// A parameter given only a default is read-only with Min, Default and Max all equal, so it
        /// can never be set.
        /// </summary>
        protected Base(string oName, T_ParameterValueType nDefault, string oInfo) : 
            this(oName, true, nDefault, nDefault, nDefault, oInfo) { }

        protected Base(string oName, T_ParameterValueType nMin, T_ParameterValueType nDefault, T_ParameterValueType nMax, string oInfo) :
            this(oName, false, nMin, nDefault, nMax, oInfo) { }

        protected Base(string oName, bool bReadOnly, T_ParameterValueType nMin, T_ParameterValueType nDefault, T_ParameterValueType nMax, string oInfo) :
            base(oName, bReadOnly, oInfo)
        {
            // Null checks only matter for reference types such as string; value types pass
            // through.
            Util.ThrowArgumentNullExceptionIfNull(nMin, "nMin");
            Util.ThrowArgumentNullExceptionIfNull(nDefault, "nDefault");
            Util.ThrowArgumentNullExceptionIfNull(nMax, "nMax");

            mMin = nMin;
            mDefault = nDefault;
            mMax = nMax;
            mValue = nDefault; // Note: the default is already the right default value to be returned from Value

            // The constructor throws ArgumentOutOfRangeException if Default lies outside Min..Max;
            // Min greater than Max makes every default fail.
            if (!IsInRange(mDefault))
            {
                throw new System.ArgumentOutOfRangeException("Default is not in range", "nDefault");
            }
        }

        public override Object MinObject
        {
            get
            {
                return Min;
            }
        }
        public virtual T_ParameterValueType Min
        {
            get
            {
                return mMin;
            }
        }
        public override Object DefaultObject
        {
            get
            {
                return Default;
            }
        }

        public virtual T_ParameterValueType Default
        {
            get
            {
                return mDefault;
            }
        }
        public override Object MaxObject
        {
            get
            {
                return Max;
            }
        }
        public virtual T_ParameterValueType Max
        {
            get
            {
                return mMax;
            }
        }

        public override Object ValueObject
        {
            get
            {
                return Value;
            }
            set
            {
                // A value of the wrong type fails this cast with InvalidCastException before any
                // range check.
                Value = (T_ParameterValueType)value; // Call typed Setter
            }
        }


        /// <summary>
        /// The getter returns Default until the parameter becomes persistent, so an older mValue
        /// from a copy is hidden while IsDefault holds.
        /// </summary>
        public virtual T_ParameterValueType Value
        {
            get
            {
                if (IsDefault)
                {
                    return Default;
                }
                return mValue;                
            }
            set
            {
                // Read-only parameters reject every set; ResetToDefaultValue does not set them.
                if (ReadOnly)
                {
                    throw new System.InvalidOperationException("Value set was called on a readonly parameter");
                }

                if (IsInRange(value))
                {
                    // The old value passed to handlers is the stored mValue, which can differ from
                    // what the getter returned before the set while the parameter was still
                    // default.
                    T_ParameterValueType nOldValue = mValue;
                    mValue = value;
                    // Any successful set marks the parameter persistent, even if the new value
                    // equals Default.
                    MakePersistent = true;
                    RaiseValueChanged(nOldValue);
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException("Base value is out of range", "value");
                }
            }
        }

        public override bool IsDefaultEqual(Object oObject)
        {
            return Default.Equals(oObject);
        }

        public override bool IsValueEqual(Object oObject)
        {
            return Value.Equals(oObject);
        }

        public override bool IsInRange(Object oValue)
        {
            return IsInRange((T_ParameterValueType)oValue);
        }

        public abstract bool IsInRange(T_ParameterValueType nValue);

        /// <summary>
        /// A read-only parameter always holds its default and is left as it is. Otherwise handlers
        /// still see a ValueChanged event here, raised while the parameter is persistent; only
        /// afterwards is it marked default again.
        /// </summary>
        public override Parameter.Base ResetToDefaultValue()
        {
            if (!ReadOnly) Value = Default; // sets mMakePersistent=true -> that must not happen through this function -> so set it to false afterwards
            MakePersistent = false;
            return this;
        }

        private void RaiseValueChanged(T_ParameterValueType oOldValue)
        {
            ValueChangedHandler oHandler = mValueChanged;
            if (oHandler != null) oHandler(this, oOldValue, this.Value);
        }
    }

    /// <summary>This class implements a Float Parameter</summary>
    public class DoubleParameter : Base<double>
    {
        public DoubleParameter(DoubleParameter oOther) : base(oOther) { }

        public DoubleParameter(string oName, double nDefault) : this(oName, nDefault, "") { }

        public DoubleParameter(string oName, double nMin, double nDefault, double nMax) : this(oName, nMin, nDefault, nMax, "") { }

        public DoubleParameter(string oName, bool bReadOnly, double nMin, double nDefault, double nMax) : this(oName, bReadOnly, nMin, nDefault, nMax, "") { }

        public DoubleParameter(string oName, double nDefault, string oInfo) : 
            this(oName, true, nDefault, nDefault, nDefault, oInfo) { }

        public DoubleParameter(string oName, double nMin, double nDefault, double nMax, string oInfo) : 
            this(oName, false, nMin, nDefault, nMax, oInfo) { }

        public DoubleParameter(string oName, bool bReadOnly, double nMin, double nDefault, double nMax, string oInfo) :
            base(oName, bReadOnly, nMin, nDefault, nMax, oInfo)
        {}

        public override string Type
        {
            get
            {
                return "Float";
            }
        }

        public override bool IsInRange(double nValue)
        {
            // Both bounds are inclusive. NaN compares false against both, so it is never in range.
            return (this.Min <= nValue) && (nValue <= this.Max);
        }

        /// <summary>Convert oValueString to its double equivalent.</summary>
        /// <exception cref="System.ArgumentOutOfRangeException">If oValueString does not equal or is between oMin and oMax</exception>
        public static double ParseValue(double nMin, string oValueString, double nMax)
        {
            DoubleParameter oParameterParser = new DoubleParameter(nMin, nMax);
            return oParameterParser.Value = double.Parse(oValueString, NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Min doubles as the default so construction always passes the range check when nMin is
        /// not above nMax.
        /// </summary>
        private DoubleParameter(double nMin, double nMax) : base("DoubleParameter", false, nMin, nMin, nMax, "for parsing")
        { }
    }
}
