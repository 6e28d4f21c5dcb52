using System;
using System.Linq.Expressions;

namespace iMobility.Util
{
    /// <summary>
    /// Names of members taken from lambda expressions, e.g. GetMemberName(() => this.Name) gives
    /// "Name", so property-changed names follow renames.
    /// </summary>
    public static class Reflector
    {
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            Expression body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Expression is not a member access", "expression");
            }
            return member.Member.Name;
        }
    }
}
