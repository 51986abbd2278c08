using System;
using System.Linq.Expressions;

namespace Foundation.Common
{
    internal static class Reflector
    {
        /// <summary>
        /// The name of the member (variable, field or property) the expression reads, e.g. "products"
        /// for () => products.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var member = expression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression does not read a member.", nameof(expression));

            return member.Member.Name;
        }
    }
}
