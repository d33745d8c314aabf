using System.Linq.Expressions;

namespace ABLEWeb.Extensions
{
    public static class ExpressionExtension
    {
        /// <summary>
        /// Gets the name of the member the expression reads, e.g. "Id" for x =&gt; x.Id.
        /// </summary>
        public static string GetMemberName<T, TResult>(this Expression<Func<T, TResult>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
