/*
 * xUnit tests that pin down how ObjProperty reads, edits and searches its value, and how ADO.NET
 * readers and tables turn into PropertyBag instances. Parsed bags come from JobTests.ParseSample
 * and the sample DataTable from JobTests.PeopleTable. Each test builds its own properties, so no
 * state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    /// <summary>
    /// Rules under reading, editing and searching values, and under the ADO.NET conversion.
    /// </summary>
    public class ValueRuleTests
    {
        /// <summary>
        /// Validator that rejects every value, so a test can show that a refused assignment leaves
        /// Value unchanged.
        /// </summary>
        private class RefuseAll : IPropertyValueValidator
        {
            public bool IsValidValue(ObjProperty sender, object value)
            {
                return false;
            }
        }

        [Fact]
        public void TypedSettersClearTheValueOnNull()
        {
            ObjProperty property = new ObjProperty("p", null, false);
            property.ValueAsInt = 1;
            // Setting a typed setter to null clears Value instead of keeping the previous number
            // or flag.
            property.ValueAsInt = null;
            Assert.Null(property.Value);
            property.ValueAsDouble = 1.5;
            property.ValueAsDouble = null;
            Assert.Null(property.Value);
            property.ValueAsBoolean = true;
            property.ValueAsBoolean = null;
            Assert.Null(property.Value);
        }

        [Fact]
        public void ValueAsStringOnlyForPlainText()
        {
            // ValueAsString yields null for int, DateTime and PropertyBag values, and only a
            // stored string comes back as text.
            Assert.Null(new ObjProperty("n", 12, "=", null).ValueAsString);
            Assert.Null(new ObjProperty("d", DateTime.Now, "=", null).ValueAsString);
            Assert.Null(new ObjProperty("b", new PropertyBag(), "=", null).ValueAsString);
            Assert.Equal("-5", new ObjProperty("s", "-5", "=", null).ValueAsString);

            // A leading minus sign makes "-5" fail IsNumber, while " 12 " passes despite its
            // surrounding spaces.
            Assert.False(new ObjProperty("s", "-5", "=", null).IsNumber());
            Assert.True(new ObjProperty("s", " 12 ", "=", null).IsNumber());
        }

        [Fact]
        public void SettersAndValidatorFollowTheirRules()
        {
            ObjProperty property = new ObjProperty("p", null, false) { ValueValidator = new RefuseAll() };
            // The validator refuses "x", so Value stays null.
            property.Value = "x";
            Assert.Null(property.Value);

            PropertyBag bag = new PropertyBag("children");
            property.ValueAsPropertyBag = bag;
            Assert.Same(bag, property.Children);
            // Unlike the typed setters, assigning null here keeps the existing Children bag.
            property.ValueAsPropertyBag = null;
            Assert.Same(bag, property.Children);

            ObjProperty text = new ObjProperty("t", null, false);
            text.ValueAsString = "first";
            // The test expects the second string not to replace the first, so Value stays "first".
            text.ValueAsString = "second";
            Assert.Equal("first", text.Value);
        }

        [Fact]
        public void ReadOnlyAndPathComeFromTheParent()
        {
            ObjProperty parent = new ObjProperty("p", null, false);
            ObjProperty child = new ObjProperty(null, parent, false);
            Assert.False(child.IsReadOnly);
            parent.IsReadOnly = true;
            // Once the parent is read-only, the child reports read-only whatever its own flag is
            // set to.
            child.IsReadOnly = true;
            child.IsReadOnly = false;
            Assert.True(child.IsReadOnly);
            // The path joins names from the root with backslashes, and the unnamed child appears
            // as •.
            Assert.Equal(@"\p\•", child.Path);
        }

        [Fact]
        public void SearchRules()
        {
            ObjProperty root = new ObjProperty("r", null, false)
            {
                Children = JobTests.ParseSample("<r><book id=\"1\"><bookmark>p1</bookmark></book><id>2</id></r>").Bag
            };
            // Only the id attribute of book matches value "1", so the id element holding 2 is not
            // returned.
            Assert.Equal("1", Assert.Single(root.SearchList("id", "1")).Value);
            Assert.Equal("bookmark", Assert.Single(root.SearchList("book", "1")).Name);
            // With a null value only names are compared, and "book" also matches "bookmark", in
            // document order.
            Assert.Equal(new[] { "book", "bookmark" }, root.SearchList("book", null).Select(p => p.Name));

            ObjProperty nested = new ObjProperty("r", null, false)
            {
                Children = JobTests.ParseSample("<r><list><a>1</a><list><b>2</b></list></list></r>").Bag
            };
            // Outer list first, with 2 entries (a and the inner list), then the inner list with 1.
            List<PropertyBag> lists = nested.PropertyBagNamedList("list", true);
            Assert.Equal(new[] { 2, 1 }, lists.Select(l => l.Count));
        }

        [Fact]
        public void EmptyAdoNetSourcesGiveEmptyBags()
        {
            DataTableReader closed = JobTests.PeopleTable().CreateDataReader();
            closed.Close();
            // A closed reader gives an empty bag rather than an error.
            Assert.Empty(ObjProperty.DataReader2PropertyBag(closed));

            DataTable empty = JobTests.PeopleTable();
            empty.Rows.Clear();
            DataTableReader reader = empty.CreateDataReader();
            Assert.Empty(ObjProperty.DataReader2PropertyBag(reader));
            // The reader has not been advanced and holds no rows, so there is no current record to
            // convert.
            Assert.Empty(ObjProperty.DataReaderCurrentRecord2PropertyBag(empty.CreateDataReader(), "rec", null));

            DataTable noColumns = new DataTable();
            noColumns.Rows.Add(noColumns.NewRow());
            // A row with no columns contributes no properties.
            Assert.Empty(ObjProperty.DataTable2PropertyBag(noColumns));
        }
    }
}
