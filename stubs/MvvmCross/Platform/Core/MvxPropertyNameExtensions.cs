// Stand-in for MvvmCross.Platform.Core.MvxPropertyNameExtensionMethods (MvvmCross 5).
using System;
using System.Linq.Expressions;

namespace MvvmCross.Platform.Core
{
    public static class MvxPropertyNameExtensions
    {
        /// <summary>The name of the property a lambda such as <c>() => Title</c> reads.</summary>
        public static string GetPropertyNameFromExpression<T>(this object aTarget, Expression<Func<T>> aExpression)
        {
            var body = aExpression.Body is UnaryExpression unary ? unary.Operand : aExpression.Body;
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("Not a property expression: " + aExpression);
        }
    }
}
