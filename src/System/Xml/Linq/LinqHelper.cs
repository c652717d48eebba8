/*
 * Extension methods that inspect XML elements and runtime types. The XML helpers render an
 * element's name with the namespace prefix in scope. The reflection helpers classify a Type as
 * dictionary, list, array, generic delegate, expression, nullable, numeric or enum, and pull out
 * its item types. TypeName ties these together: it asks each extractor for item types, picks one
 * formatting case in a fixed order, and recurses on the type arguments to build a readable
 * C#-style name.
 */
using System.Linq;
using System.Xml.Linq;

namespace System.Xml.Linq
{
    public static class XmlLinqExtensions
    {

        public static string NsPrefixedName(this XElement element)
        {
            string localName = element.Name.LocalName;
            // GetPrefixOfNamespace looks up the prefix declared in scope for the element's
            // namespace; a null or empty result yields the bare local name, e.g. "item" rather
            // than "ns:item".
            string nsPrefix = element.GetPrefixOfNamespace(element.Name.Namespace);
            string result = (String.IsNullOrEmpty(nsPrefix) ? "" : nsPrefix + ":") + localName;
            return result;
        }

        public static string NsPrefixedName(this XNode elementNode)
        {
            // Only elements have names, so text, comments and other node kinds yield an empty
            // string instead of an exception.
            XElement element = elementNode as XElement;
            if (element == null)
            {
                return "";
            }
            return element.NsPrefixedName();
        }


    };


    // Reflection Extension
}

namespace System.Reflection
{
    public static class ReflectionExtensions
    {
        public static bool IsDictionary(this Type type)
        {
            // Matches only Dictionary<,> itself, open or closed, and not IDictionary
            // implementations; subclasses are covered by IsDictionaryBased.
            return (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Collections.Generic.Dictionary<,>));
        }

        public static bool IsFunc(this Type type)
        {
            // Any generic delegate passes, because generic delegate types derive directly from
            // MulticastDelegate, so Action<T> qualifies as well as Func<...>.
            return (type != null && type.IsGenericType && type.BaseType == typeof(MulticastDelegate));
        }

        public static bool IsExpression(this Type type)
        {
            // Expression<TDelegate> derives from LambdaExpression, so the second comparison is the
            // one that catches it.
            return (type != null && type.IsGenericType && (type.BaseType == typeof(Linq.Expressions.Expression) || type.BaseType == typeof(Linq.Expressions.LambdaExpression)));
        }

        public static bool IsDictionaryBased(this Type type)
        {
            Type theType = type;
            while (theType != null)
            {
                if (theType.IsDictionary())
                {
                    return true;
                }
                theType = theType.BaseType;
            }
            return false;
        }

        public static Type[] FuncItemTypes(this Type type)
        {
            if (!IsFunc(type))
            {
                return null;
            }
            // For Func<int, string> this returns [Int32, String], the parameter types followed by
            // the result type, which is the order TypeName prints them in.
            Type[] fArgs = type.GetGenericArguments();
            if (fArgs != null)
            {
                Type[] argTypeArray = fArgs.ToArray();
                return argTypeArray;
            }
            return null;
        }

        public static Type[] ExpressionItemTypes(this Type type)
        {
            if (!IsExpression(type))
            {
                return null;
            }
            // For Expression<Func<int, bool>> the single argument is the delegate type Func<Int32,
            // Boolean>, which TypeName then formats recursively.
            Type[] fArgs = type.GetGenericArguments();
            if (fArgs != null)
            {
                Type[] argTypeArray = fArgs.ToArray();
                return argTypeArray;
            }
            return null;
        }

        public static Type[] DictionaryItemTypes(this Type type)
        {
            // A direct Dictionary is used as is; for a subclass only the immediate base type is
            // read, so the type arguments come from one level up. Null input fails both checks and
            // returns null.
            Type dictionaryType = type.IsDictionary() ? type : (type.IsDictionaryBased() ? type.BaseType : null);
            {
                if (dictionaryType == null)
                {
                    return null;
                }
                Type[] dictArgs = dictionaryType.GetGenericArguments();
                // Exactly two arguments are required, key first, then value.
                if (dictArgs != null && dictArgs.Count() == 2)
                {
                    Type keyType = dictArgs[0];
                    Type itemType = dictArgs[1];
                    Type[] argTypeArray = { keyType, itemType };
                    return argTypeArray;
                }
                return null;
            }
        }

        public static bool IsList(this Type type)
        {
            // Only List<> and IEnumerable<> themselves count; a class that merely implements
            // IEnumerable<T> does not, because interfaces are not on the BaseType chain that
            // IsListBased walks.
            bool isList = (type != null && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Collections.Generic.List<>) || type.GetGenericTypeDefinition() == typeof(Collections.Generic.IEnumerable<>)));
            return isList;
        }

        public static Type ListItemType(this Type type)
        {
            // As in DictionaryItemTypes, a list subclass is resolved through its immediate base
            // type only.
            Type collectionType = type.IsList() ? type : (type.IsListBased() ? type.BaseType : null);
            {
                if (collectionType == null)
                {
                    return null;
                }
                Type[] listArgs = collectionType.GetGenericArguments();
                if (listArgs != null && listArgs.Count() == 1)
                {
                    Type itemType = listArgs[0];
                    return itemType;
                }
                return null;
            }
        }

        public static Type ArrayItemType(this Type type)
        {
            if (type == null)
            {
                return null;
            }
            if (!type.IsArray())
            {
                return null;
            }
            // Because IsArray tests HasElementType, pointer and by-ref types also return their
            // element type here, not only arrays.
            return type.GetElementType();
        }

        public static Type ListOrArrayItemType(this Type type)
        {
            if (type == null)
            {
                return null;
            }
            // Lists are checked before arrays; a type that is neither yields null.
            if (type.IsList() || type.IsListBased())
            {
                return type.ListItemType();
            }
            if (type.IsArray())
            {
                return type.ArrayItemType();
            }
            return null;
        }

        public static bool IsListBased(this Type type)
        {
            Type theType = type;
            // Walks from the type itself up through each base class until the null base above
            // object.
            while (theType != null)
            {
                if (theType.IsList())
                {
                    return true;
                }
                theType = theType.BaseType;
            }
            return false;
        }

        public static bool IsArray(this Type type)
        {
            // HasElementType is true for arrays, pointers and by-ref types.
            bool isArray = (type != null && type != typeof(string) && type.HasElementType);
            return isArray;
        }

        public static bool IsNullable(this Type type)
        {
            return (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        public static bool IsParameterizedTemplateClass(this Type type)
        {
            // True for open generic types such as List<>, or for types that still refer to an
            // unbound type parameter.
            return (type != null && type.ContainsGenericParameters);
        }

        public static bool IsNumeric(this Type type)
        {
            return (type != null && (type.IsInteger() || type.IsFloatNumeric()));
        }

        public static bool IsInteger(this Type type)
        {
            // Compares against the name "Int32" only: int passes, while long ("Int64") and short
            // ("Int16") do not, and any type whose name begins with "Int32" also passes.
            return (type != null && type.Name.StartsWith(typeof(int).Name));
        }

        public static bool IsFloatNumeric(this Type type)
        {
            // Only double and float count; decimal is not treated as floating point here.
            return (type != null && (type == typeof(double) || type == typeof(float)));
        }

        public static bool IsEnumBased(this Type type)
        {
            Type theType = type;
            while (theType != null)
            {
                if (theType.IsEnum)
                {
                    return true;
                }
                theType = theType.BaseType;
            }
            return false;
        }

        public static bool IsIndexed(this PropertyInfo p)
        {
            // Indexers such as this[int i] have index parameters, while ordinary properties have
            // none.
            return (p != null && p.GetIndexParameters().Length != 0);
        }

        public static string TypeName(this Type type)
        {
            if (type == null)
            {
                return "";
            }

            // All extractors run up front and each returns null when its category does not apply.
            // The checks below take the first match in this order: dictionary, then delegate or
            // expression, then plain or nullable when there is no list item type, then list.
            Type nullableType = type.IsNullable() ? Nullable.GetUnderlyingType(type) : null;
            Type itemType = type.ListItemType();
            Type[] itemDictTypes = type.DictionaryItemTypes();
            Type[] itemFuncTypes = type.FuncItemTypes();
            Type[] itemExprTypes = type.ExpressionItemTypes();
            Type[] itemBracketedTypes = (itemFuncTypes != null) ? itemFuncTypes : itemExprTypes;

            string result = "";
            if (itemDictTypes != null && itemDictTypes.Length >= 2)
            {
                // special case: dictionary
                result = type.Name.Replace("`2", "");
                // Example: Dictionary<string, List<int>> has Name "Dictionary`2", giving
                // "Dictionary<String, List<Int32>>" after recursing on both arguments.
                result += "<" + itemDictTypes[0].TypeName() + ", " + itemDictTypes[1].TypeName() + ">";
                return result;
            }

            if (itemBracketedTypes != null)
            {
                // special case: Func<> or Expression<>
                result = type.Name;
                // The backtick and arity suffix are cut, so "Func`2" becomes "Func"; a name
                // without a backtick is kept whole.
                int dashPos = result.IndexOf("`");
                int iCount = 0;
                if (dashPos > 0)
                {
                    result = result.Substring(0, dashPos);
                }
                result += "<";
                foreach (Type iType in itemBracketedTypes)
                {
                    if (iCount > 0)
                    {
                        result += ", ";
                    }
                    result += iType.TypeName();
                    iCount++;
                }
                result += ">";
                return result;
            }

            if (itemType == null)
            {
                // other cases: nullable or normal types
                if (nullableType == null)
                {
                    // Arrays end here with their runtime name, e.g. int[] gives "Int32[]".
                    return type.Name;
                }
                else
                {
                    // The underlying type uses its plain Name rather than TypeName, so it gets no
                    // further formatting.
                    return "Nullable<" + nullableType.Name + ">";
                }
            }
            // special case: list
            result = type.Name.Replace("`1", "");
            result += "<" + itemType.TypeName() + ">";
            return result;
        }

    };





}
