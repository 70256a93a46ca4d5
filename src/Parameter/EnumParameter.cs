/*
 * Holds an enumeration-valued configuration parameter, handing the name, read-only flag, minimum,
 * default, maximum and info text to Base<Enum>. All public constructors chain into the
 * six-argument form. The forms that take only a default set minimum, default and maximum to that
 * value and make the parameter read-only. The min/default/max forms without a flag make it
 * writable. Range checks go through Enum.CompareTo, and ParseValue turns text into a value of the
 * minimum's enum type.
 */
using System;
using System.Security;

namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    public class EnumParameter : Base<Enum>
    {
        #region Constructors

        #region Copy
        public EnumParameter(EnumParameter oOther)
            : base(oOther)
        {

        }
        #endregion

        #region Constant value
        public EnumParameter(string oName, Enum nDefault)
            : this(oName, nDefault, "")
        {
        }
        public EnumParameter(string oName, Enum nMin, Enum nDefault, Enum nMax)
            : this(oName, nMin, nDefault, nMax, "")
        {
        }
        public EnumParameter(string oName, bool bReadOnly, Enum nMin, Enum nDefault, Enum nMax)
            : this(oName, bReadOnly, nMin, nDefault, nMax, "")
        {
        }
        public EnumParameter(string oName, Enum nDefault, string oInfo)
            : this(oName, true, nDefault, nDefault, nDefault, oInfo)
        {
        }
        public EnumParameter(string oName, Enum nMin, Enum nDefault, Enum nMax, string oInfo)
            : this(oName, false, nMin, nDefault, nMax, oInfo)
        {
        }
        public EnumParameter(string oName, bool bReadOnly, Enum nMin, Enum nDefault, Enum nMax, string oInfo)
            : base(oName, bReadOnly, nMin, nDefault, nMax, oInfo)
        {
        }
        #endregion
        #endregion

        #region Overrides
        public override String Type
        {
            get
            {
                return "Enumeration";
            }
        }
        /// <summary>
        /// Both bounds are inclusive, and CompareTo throws ArgumentException if nValue is of a
        /// different enum type than Min or Max.
        /// </summary>
        public override Boolean IsInRange(Enum nValue)
        {
            return (nValue.CompareTo(Min) >= 0) && (nValue.CompareTo(Max) <= 0); 
        }
        #endregion

        #region Support methods

        /// <summary>
        /// The assignment expression yields the parsed value itself, not a re-read of Value.
        /// Enum.Parse throws on text it cannot match to the enum type.
        /// </summary>
        public static Enum ParseValue(Enum nMin, String oValueString, Enum nMax)
        {
            return new EnumParameter(nMin, nMax).Value = (Enum)Enum.Parse(nMin.GetType(), oValueString);  
            
        } 

        /// <summary>
        /// Used only by ParseValue: it is writable and uses the minimum as its default, so the
        /// Value assignment there can proceed.
        /// </summary>
        private EnumParameter(Enum nMin, Enum nMax)
            : base("EnumParameter", false, nMin, nMin, nMax, "for parsing")
        {
        }

        #endregion
    }
}
