/*
 * Reflection helpers that build a typed list instance from loose objects and gather a type's
 * properties up its inheritance chain, deduplicated by name so that a derived declaration hides a
 * base one with the same name.
 */
using dorsato.ToolBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace dorsato.ToolBox
{
    public static class RefelctionHelpers
    {
        #region Generics

        /// <summary>
        /// Returns null when either argument is null or listType fails both list checks. Otherwise
        /// each item is converted to the first generic argument of the chosen base type and added
        /// through that type's Add method.
        /// </summary>
        public static object ConvertList(IEnumerable<object> value, Type listType)
        {
            if (value == null || listType == null)
                return null;

            Type baseType = 
                listType.IsList() ? listType :
                 listType.IsListBased() ? listType.BaseType : null;
            if (baseType == null)
                return null;

            Type containedType = baseType.GenericTypeArguments.First();

            var items = value.Select(item => System.Convert.ChangeType(item, containedType)).ToList();
            
            // The instance is created from listType itself, so listType needs a public
            // parameterless constructor. If no Add method is found, the new list comes back empty.
            object list = Activator.CreateInstance(listType);
            MethodInfo addMethod = baseType.GetMethod("Add");
            if (addMethod != null)
            {
                foreach (var item in items)
                    addMethod.Invoke(list, new[] { item});
            }

              

            return list;
        }
        #endregion

        #region Types

        public static Assembly GetAssemblyForType(this Type type)
        {
            if (type == null)
                return null;
            return type.Assembly;            
        }

        #endregion

        #region Properties 

        #region EqualityCompare Property
        private class PropertyInfoNameEqualityComparer : System.Collections.Generic.IEqualityComparer<PropertyInfo>
        {
            public bool Equals(PropertyInfo x, PropertyInfo y)
            {
                return x.Name == y.Name;
            }

            public int GetHashCode(PropertyInfo obj)
            {
                if (obj == null)
                    return 0;
                return obj.Name.GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Walks the hierarchy recursively. For a class B deriving from A, B's properties go in
        /// first, then A's properties whose names are not already present.
        /// </summary>
        public static PropertyInfo[] GetPropertiesForTypeHierarchy(this Type type, bool getPrivateMembers)
        {
            List<PropertyInfo> list = new List<PropertyInfo>();
            if (type == null)
                return list.ToArray();


            Type baseType = type.BaseType;


            // Only the public path uses DeclaredOnly. The private path also returns inherited
            // members, which the name filter below drops.
            if (!getPrivateMembers)
                list.AddRange(type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));
            else
                list.AddRange(type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));

            if (baseType != null && !baseType.Assembly.GlobalAssemblyCache)
            {
                list.AddRange(type.BaseType.GetPropertiesForTypeHierarchy(getPrivateMembers).Where(i => !list.Exists(i0 => i0.Name ==i.Name)));
            }

            // Distinct with the name comparer keeps the first entry for each name.
            return list.Distinct(new PropertyInfoNameEqualityComparer()).ToArray();
        }
        #endregion

    }
}
