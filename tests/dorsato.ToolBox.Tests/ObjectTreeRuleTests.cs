/*
 * Pins down how ObjProperty decides whether a value is expanded into children or kept whole, and
 * how property values and output names are read. Facts switch the static force-include and exclude
 * registries, MaxNestLevel and UsePropertyNamesForOutput. Each restores the default in finally.
 * Where a change cannot be undone, the fact uses a type that no other fact touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    /// <summary>
    /// List`1 starts out force-included, so both lists are expanded into one child per element.
    /// </summary>
    public class Tagged
    {
        public List<string> Tags { get; set; } = new List<string> { "a", "b" };
        public List<int> Nums { get; set; } = new List<int> { 3, 4 };
    }

    /// <summary>
    /// Each member stresses one reading rule: a throwing getter, a property returning its own
    /// object, two PropertyNames attributes and an enum.
    /// </summary>
    public class Quirky
    {
        public string Boom => throw new InvalidOperationException("no");
        public Quirky Me => this;
        [PropertyNames("first")]
        [PropertyNames("second")]
        public string Named { get; set; } = "n";
        public DayOfWeek Day { get; set; } = DayOfWeek.Monday;
    }

    /// <summary>
    /// A user struct that IsSystemType is still expected to treat as a system type.
    /// </summary>
    public struct Pair
    {
        public int Left { get; set; }
    }

    /// <summary>
    /// Rules under the object-to-tree jobs: which types are expanded and how values are taken.
    /// </summary>
    public class ObjectTreeRuleTests
    {
        /// <summary>
        /// The string form names the open generic type, with the arity suffix after the backtick.
        /// </summary>
        private const string ListType = "System.Collections.Generic.List`1";

        [Fact]
        public void ForceIncludedTypeIsExpandedUntilRemoved()
        {
            Assert.False(ObjProperty.IsSystemType(typeof(List<string>)));
            string xml = PropertyBagContainer.ParseObject(new Tagged(), null).XmlString;
            Assert.Contains("<String>a</String>", xml);
            Assert.Contains("\"name\":\"Tags\",\"children\":", PropertyBagContainer.ParseObject(new Tagged(), null).GetDataContractJsonString());

            // Removed by name, List becomes a system type again and is kept whole as the Value.
            // The finally block adds it back for later facts.
            Assert.True(ObjProperty.RemoveForceIncludeSystemType(ListType));
            try
            {
                Assert.True(ObjProperty.IsSystemType(typeof(List<string>)));
                ObjProperty tags = PropertyBagContainer.ParseObject(new Tagged(), null).Bag[0].Children["Tags"];
                Assert.False(tags.HasChildren);
                Assert.IsType<List<string>>(tags.Value);
            }
            finally
            {
                ObjProperty.ForceIncludeSystemType(ListType);
            }
        }

        [Fact]
        public void FlatListElementsKeepTheirValues()
        {
            // Int elements become children named Int32 that keep the number, so the JSON writes 3
            // without quotes.
            PropertyBagContainer container = PropertyBagContainer.ParseObject(new Tagged(), null);
            Assert.Contains("<Nums><Int32>3</Int32><Int32>4</Int32></Nums>", container.XmlString.Replace("\n", "").Replace(" ", ""));
            Assert.Contains("{\"dataTypeName\":\"Int32\",\"name\":\"Int32\",\"value\":3}", container.GetDataContractJsonString());
        }
    

        [Fact]
        public void ExcludedWinsOverForceIncludedAndFlatTypesStayFlat()
        {
            // The exclusion of a type cannot be undone: nothing else uses Rectangle.
            Assert.True(ObjProperty.ForceIncludeSystemType(typeof(System.Drawing.Rectangle)));
            try
            {
                // While force-included, Rectangle is expanded. A later exclusion wins over the
                // force-include.
                Assert.False(ObjProperty.IsSystemType(typeof(System.Drawing.Rectangle)));
                ObjProperty.ExcludeSystemType(typeof(System.Drawing.Rectangle));
                Assert.True(ObjProperty.IsSystemType(typeof(System.Drawing.Rectangle)));
            }
            finally
            {
                ObjProperty.RemoveForceIncludeSystemType(typeof(System.Drawing.Rectangle));
            }

            // Excluding the assembly that holds List wins over the force-include of List`1.
            Assert.True(ObjProperty.ExcludeSystemAssembly(typeof(List<string>)));
            try
            {
                Assert.True(ObjProperty.IsSystemType(typeof(List<string>)));
            }
            finally
            {
                ObjProperty.RemoveExcludeSystemAssembly(typeof(List<string>));
            }

            // Structs, CultureInfo, arrays and null count as system types, while Uri does not.
            Assert.True(ObjProperty.IsSystemType(typeof(Pair)));
            Assert.True(ObjProperty.IsSystemType(typeof(System.Globalization.CultureInfo)));
            Assert.True(ObjProperty.IsSystemType(typeof(int[])));
            Assert.True(ObjProperty.IsSystemType((object)null));
            Assert.False(ObjProperty.IsSystemType(typeof(Uri)));
        }

        [Fact]
        public void NestLimitEndsDeepGraphsInStrings()
        {
            // Neither 0 nor 33 moves the limit from 8, so both fall outside the values the setter
            // accepts.
            ObjProperty.MaxNestLevel = 0;
            ObjProperty.MaxNestLevel = 33;
            Assert.Equal(8, ObjProperty.MaxNestLevel);

            // At a limit of 2, Home is too deep to expand and holds its type's full name as a
            // string.
            ObjProperty.MaxNestLevel = 2;
            try
            {
                ObjProperty root = PropertyBagContainer.ParseObject(new Customer(), null).Bag[0];
                Assert.Equal(typeof(Address).FullName, root.Children["Home"].Value);
            }
            finally
            {
                ObjProperty.MaxNestLevel = 8;
            }
            Assert.Equal("Bern", PropertyBagContainer.ParseObject(new Customer(), null).Bag[0].Children["Home"].Children["City"].Value);
        }

        [Fact]
        public void PropertyValuesAndNames()
        {
            PropertyBag bag = ObjProperty.Object2PropertyBag(new Quirky(), "q", null, 0);
            // A throwing getter yields a message string instead of an exception, and the
            // self-returning Me is left out.
            Assert.StartsWith("could not get value: ", (string)bag["Boom"].Value);
            Assert.Null(bag["Me"]);
            // With two PropertyNames attributes, the first is expected as the output name.
            Assert.Equal("first", bag["Named"].OutputName);
            Assert.Equal("Monday", bag["Day"].ValueAsString);
            Assert.Equal(1, bag["Day"].Value);

            // With this switch off, OutputName falls back to the plain property name.
            ObjProperty.UsePropertyNamesForOutput = false;
            try
            {
                Assert.Equal("Named", bag["Named"].OutputName);
            }
            finally
            {
                ObjProperty.UsePropertyNamesForOutput = true;
            }
        }
    }
}
