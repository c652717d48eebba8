using System;
using System.Linq;
using System.Linq.Expressions;
namespace dorsato.root
{
    /// <summary>
    /// A static class that provides data about objects.
    /// </summary>
    public static class XObjectInfo
    {
        #region STATIC METHODS


        #region GetPropertyName
        /// <summary>
        /// Returns the Name of a property from a lambda expression. This is a safe way to get
        /// a property name for notification properties.
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetPropertyName<TProperty>(Expression<Func<TProperty>> property)
        {
            // Works only when the lambda body is a member access. For example, () => Status gives
            // "Status", but a method call body gives null, and so does a null expression.
            if (property == null)
                return null;

            MemberExpression me = property.Body as MemberExpression;

            if (me == null || me.Member == null)
                return null;
            return me.Member.Name;
        }
        #endregion

        #endregion
    }
}
