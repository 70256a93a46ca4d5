/*
 * Holds a string-valued configuration parameter on top of Base<String>, and every constructor
 * chain ends in the six-argument form. Constructors that take no bounds fill minimum and maximum
 * with "-". Those without a read-only flag make the parameter read-only. No range applies, since
 * IsInRange accepts any string.
 */
using System;
using System.Security;

namespace Vector.CANoe.NodeLayer.Configuration.Parameter
{
    public class StringParameter : Base<String>
    {
        #region Constructors

        #region Copy
        public StringParameter(StringParameter oOther)
            : base(oOther)
        {
        }
        #endregion

        #region Constant value
        /// <summary>
        /// Forwards true and then an empty info text, so StringParameter("n", "x") is read-only
        /// with default "x" and both bounds "-".
        /// </summary>
        public StringParameter(string oName, string nDefault)
            : this(oName, true, nDefault)
        {
        }
        public StringParameter(string oName, bool bReadOnly, string nDefault)
            : this(oName, bReadOnly, nDefault, "")
        {
        }
        public StringParameter(String oName, String nDefault, String oInfo)
            : this(oName, true, "-", nDefault, "-", oInfo)
        {
        }
        public StringParameter(String oName, Boolean bReadOnly, String nDefault, String oInfo)
            : this(oName, bReadOnly, "-", nDefault, "-", oInfo)
        {
        }
        public StringParameter(String oName, Boolean bReadOnly, String nMin, String nDefault, String nMax, String oInfo)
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
                return "String";
            }
        }
        /// <summary>
        /// Min and Max are never consulted, so the "-" bounds have no effect on range checks.
        /// </summary>
        public override Boolean IsInRange(String oValue)
        {
            return true;
        }
        #endregion
    }
}
