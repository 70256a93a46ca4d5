/*
 * Argument guards that throw ArgumentNullException with the message "Must not be null" when a
 * value is null.
 */
using System;
using System.Linq.Expressions;

using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANoe.NodeLayer.Configuration
{
    internal static class Util
    {
        #region Parameter checking

        /// <summary>
        /// Pass a lambda such as () =&gt; oArg. It is compiled and run, and its body must be a
        /// member access, since the parameter name is read from that member.
        /// </summary>
        public static void ThrowArgumentNullExceptionIfNull(Expression<Func<object>> oExpression)
        {
            if(oExpression.Compile()() == null)
            {
                throw new ArgumentNullException((oExpression.Body as MemberExpression).Member.Name, "Must not be null");
            }
        }

        public static void ThrowArgumentNullExceptionIfNull(this Object oObject, string oObjectName)
        {
            if (oObject == null)
            {
                throw new ArgumentNullException(oObjectName, "Must not be null");
            }
        }
        #endregion
    }
}
