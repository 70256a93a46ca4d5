/*
 * Holds a long-valued configuration parameter on top of Base<long>. All public constructors chain
 * into the six-argument form. The forms that take only a default set minimum, default and maximum
 * to that value and make the parameter read-only. The min/default/max forms without a flag make it
 * writable. IsInRange checks inclusive bounds, and ParseValue converts text into a long through a
 * temporary writable instance.
 */
using System;
using System.Security;

namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    public class IntegerParameter : Base<long>
    {
        #region Constructors

        #region Copy
        public IntegerParameter(IntegerParameter oOther) : base(oOther)
        {

        }
        #endregion

        #region Constant value
        public IntegerParameter(string oName, long nDefault)
            : this(oName, nDefault, "")
        {
        }
        public IntegerParameter(string oName, long nMin, long nDefault, long nMax)
            : this(oName, nMin, nDefault, nMax, "")
        {
        }
        public IntegerParameter(string oName, bool bReadOnly, long nMin, long nDefault, long nMax)
            : this(oName, bReadOnly, nMin, nDefault, nMax, "")
        {
        }
        public IntegerParameter(string oName, long nDefault, string oInfo)
            : this(oName, true, nDefault, nDefault, nDefault, oInfo)
        {
        }
        public IntegerParameter(string oName, long nMin, long nDefault, long nMax, string oInfo)
            : this(oName, false, nMin, nDefault, nMax, oInfo)
        {
        }
        public IntegerParameter(string oName, bool bReadOnly, long nMin, long nDefault, long nMax, string oInfo)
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
                return "Integer";
            }
        }
        /// <summary>
        /// Inclusive on both ends: with Min 0 and Max 10, the value 10 passes and 11 fails.
        /// </summary>
        public override Boolean IsInRange(long nValue)
        {
            return (Min <= nValue) && (nValue <= Max);
        }
        #endregion

        #region Support methods

        /// <summary>
        /// Int64.Parse throws FormatException on non-numeric text and OverflowException outside the
        /// long range. The result is the parsed number as assigned, not a re-read of Value.
        /// </summary>
        public static Int64 ParseValue(Int64 nMin, String oValueString, Int64 nMax)
        {
            return new IntegerParameter(nMin, nMax).Value = Int64.Parse(oValueString);
        }

        /// <summary>
        /// Used only by ParseValue: it is writable and its default equals the minimum.
        /// </summary>
        private IntegerParameter(Int64 nMin, Int64 nMax)
            : base("IntegerParameter", false, nMin, nMin, nMax, "for parsing")
        {
        }

        #endregion
    }
}
