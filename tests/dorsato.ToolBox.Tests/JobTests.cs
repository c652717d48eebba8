/*
 * Exercises each main job of the library with one xUnit fact apiece: turning objects, XML and
 * ADO.NET data into ObjProperty trees, writing trees back as XML, data contract JSON and XML and
 * dump text, searching and editing trees, and reporting operation status. Most facts start from
 * ParseSample, so their expected names, counts and indents all follow from the shape of SampleXml.
 * Facts that change static ObjProperty settings or registries restore them in finally blocks so
 * later facts see the defaults. A few changes cannot be undone, so they use types that nothing
 * else touches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Linq;
using dorsato.root;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    /// <summary>
    /// Small nested model: under Customer.Home it checks that user types are expanded into
    /// children. Parsed on its own, it gives a container whose XML root is expected to be
    /// propertyNode.
    /// </summary>
    public class Address
    {
        public string City { get; set; } = "Bern";
    }

    /// <summary>
    /// Byte-backed enum; ReadAndEditValues expects an entry built from Shade.Dark to hold the
    /// number 2 as its Value, not the enum member.
    /// </summary>
    public enum Shade : byte { Light = 1, Dark = 2 }

    /// <summary>Excluded for good by a test: the exclusion of a type cannot be undone.</summary>
    public class ExcludedThing { }

    public class Customer
    {
        /// <summary>
        /// The attribute is expected to change only OutputName, so lookups still use Name.
        /// </summary>
        [PropertyNames("customerName")]
        public string Name { get; set; } = "Anna";
        /// <summary>
        /// Marked to be ignored, so ObjectToTree expects no Secret child.
        /// </summary>
        [PropertyBagIgnore]
        public string Secret { get; set; } = "hidden";
        /// <summary>
        /// A nested user type, expanded into its own children.
        /// </summary>
        public Address Home { get; set; } = new Address();
        /// <summary>
        /// Private, so it appears in the tree only while ObjProperty.AccessPrivateMembers is true.
        /// </summary>
        private string Code { get; set; } = "c1";
    }

    /// <summary>
    /// One short test for each job of the library (shared/JOBS.md).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// One root attribute, two elements sharing the name book that each hold an attribute and
        /// escaped text, and one plain leaf. XmlToTree expects the root attribute under
        /// _docAttributes_, book text under an XElementValue child, and the leaf as a simple Value.
        /// </summary>
        internal const string SampleXml =
            "<library city=\"Bern\"><book id=\"1\">First &amp; best</book><book id=\"2\">Second</book><owner>Anna</owner></library>";

        /// <summary>
        /// Encodes xml as UTF-8 into a memory stream and parses it with the stream overload of
        /// ParseXml.
        /// </summary>
        internal static PropertyBagContainer ParseSample(string xml = SampleXml)
        {
            return PropertyBagContainer.ParseXml(new MemoryStream(Encoding.UTF8.GetBytes(xml)), true, null);
        }

        /// <summary>
        /// Collects what dump writes as a string. StreamWriter(Stream) writes UTF-8 without a byte
        /// order mark, so the StartsWith checks see the first written character.
        /// </summary>
        internal static string DumpText(Action<StreamWriter> dump)
        {
            MemoryStream stream = new MemoryStream();
            // The writer must be disposed before ToArray, or buffered text may not yet be in the
            // stream. ToArray still works on the closed MemoryStream.
            using (StreamWriter writer = new StreamWriter(stream))
                dump(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        [Fact]
        public void ObjectToTree()
        {
            // ParseObject files the object under an entry named after its type, so the Customer
            // entry is read by that name.
            ObjProperty root = PropertyBagContainer.ParseObject(new Customer(), null).Bag["Customer"];
            Assert.Equal("Anna", root.Children["Name"].Value);
            Assert.Equal("customerName", root.Children["Name"].OutputName);
            Assert.Null(root.Children["Secret"]);
            Assert.Null(root.Children["Code"]);
            Assert.Equal("Bern", root.Children["Home"].Children["City"].Value);

            // A null list element survives as a child with a null Value, both through the
            // expanding constructor and through Object2PropertyBag.
            ObjProperty withNull = new ObjProperty("t", new List<string> { "a", null }, true, null, false, 0);
            Assert.Equal(new object[] { "a", null }, withNull.Children.Select(c => c.Value));
            Assert.Equal(new object[] { "a", null }, ObjProperty.Object2PropertyBag(new List<object> { "a", null }, "l", null, 0).Select(c => c.Value));

            // AccessPrivateMembers is static. The finally block sets it back to false, so other
            // facts still see Code hidden.
            ObjProperty.AccessPrivateMembers = true;
            try
            {
                Assert.Equal("c1", ObjProperty.Object2PropertyBag(new Customer(), "c", null, 0)["Code"].Value);
                Assert.Equal("c1", new ObjProperty("c", new Customer(), true, null, false, 0).Children["Code"].Value);
            }
            finally
            {
                ObjProperty.AccessPrivateMembers = false;
            }
        }

        [Fact]
        public void WhichTypesAreExpanded()
        {
            Assert.True(ObjProperty.IsSystemType(typeof(int)));
            Assert.True(ObjProperty.IsSystemType(typeof(string)));
            Assert.False(ObjProperty.IsSystemType(typeof(Customer)));

            // Excluding Customer's assembly makes even a Customer instance count as a system type.
            // The removal returns true, and the next check sees the default again.
            Assert.True(ObjProperty.ExcludeSystemAssembly(typeof(Customer)));
            try
            {
                Assert.True(ObjProperty.IsSystemType(new Customer()));
            }
            finally
            {
                Assert.True(ObjProperty.RemoveExcludeSystemAssembly(typeof(Customer)));
            }
            Assert.False(ObjProperty.IsSystemType(typeof(Customer)));

            // Nothing else uses System.Drawing, and the force-include of an assembly cannot be undone.
            Assert.True(ObjProperty.IsSystemType(typeof(System.Drawing.Point)));
            // Force-including Point's assembly turns Point from a system type into an expanded
            // one. ExcludeSystemType returns true for a new exclusion and false for a repeat.
            Assert.True(ObjProperty.ForceIncludeSystemAssembly(typeof(System.Drawing.Point)));
            Assert.False(ObjProperty.IsSystemType(typeof(System.Drawing.Point)));
            Assert.True(ObjProperty.ExcludeSystemType(typeof(ExcludedThing)));
            Assert.True(ObjProperty.IsSystemType(typeof(ExcludedThing)));
            Assert.False(ObjProperty.ExcludeSystemType(typeof(ExcludedThing)));
        }

        [Fact]
        public void XmlToTree()
        {
            PropertyBagContainer container = ParseSample();
            Assert.Equal("library", container.Name);
            Assert.Equal("Bern", container.Bag["_docAttributes_"].Children["city"].Value);
            // Repeated element names stay separate entries in document order. The string indexer
            // returns only the first match, so both books are gathered with Where.
            List<ObjProperty> books = container.Bag.Where(p => p.Name == "book").ToList();
            Assert.Equal(2, books.Count);
            Assert.Equal("2", books[1].Children["id"].Value);
            Assert.True(books[1].Children["id"].IsXmlAttribute);
            // Text beside attributes goes into an XElementValue child, with the &amp; entity
            // already decoded.
            Assert.Equal("First & best", books[0].Children["XElementValue"].Value);
            Assert.Equal("Anna", container.Bag["owner"].Value);

            // Parsing from an XElement must give the same XmlString as parsing the stream of the
            // same text.
            PropertyBagContainer fromElement = PropertyBagContainer.ParseXml(XDocument.Parse(SampleXml).Root, true, null);
            Assert.Equal(container.XmlString, fromElement.XmlString);

            // An XElement without an XDocument still gets its attributes under _docAttributes_.
            XElement standalone = new XElement("r", new XAttribute("a", "1"), new XElement("b", "2"));
            PropertyBagContainer fromStandalone = PropertyBagContainer.ParseXml(standalone, true, null);
            Assert.Equal("1", fromStandalone.Bag["_docAttributes_"].Children["a"].Value);
        }

        [Fact]
        public void TreeToXml()
        {
            PropertyBagContainer container = ParseSample();
            // Line breaks and indentation are stripped first, so only structure and escaping are
            // compared. Book text comes back inside XElementValue elements, not as the original
            // mixed content.
            Assert.Equal(
                "<library city=\"Bern\"><book id=\"1\"><XElementValue>First &amp; best</XElementValue></book>" +
                "<book id=\"2\"><XElementValue>Second</XElementValue></book><owner>Anna</owner></library>",
                container.XmlString.Replace("\n", "").Replace("  ", "").Replace("\r", ""));
            XElement element = container.ToXmlElement();
            Assert.Equal("Bern", element.Attribute("city").Value);
            Assert.Equal(2, element.Elements("book").Count());
            // Escaped characters in an attribute value come back as decoded text through
            // ToXmlElement.
            Assert.Equal("x & <y>", ParseSample("<r a=\"x &amp; &lt;y&gt;\"><b>1</b></r>").ToXmlElement().Attribute("a").Value);
            XElement unnamed = PropertyBagContainer.ParseObject(new Address(), null).ToXmlElement();
            Assert.Equal("propertyNode", unnamed.Name.LocalName);
            Assert.Equal("Bern", unnamed.Element("Address").Element("City").Value);

            // The space in the name is encoded as _x0020_, as XmlConvert does, and the < in the
            // value is escaped.
            ObjProperty property = new ObjProperty("my name", "a<b", "=", null);
            Assert.Equal("<my_x0020_name>a&lt;b</my_x0020_name>", property.ToXmlstring());
            // Bag output joins its entries' XML with no wrapping element for the bag's own name.
            PropertyBag bag = new PropertyBag("b") { property, new ObjProperty("n", "1", "=", null) };
            Assert.Equal("<my_x0020_name>a&lt;b</my_x0020_name><n>1</n>", bag.ToXmlstring());
        }

        [Fact]
        public void DataContractOutput()
        {
            PropertyBagContainer container = ParseSample();
            string json = container.GetDataContractJsonString();
            Assert.Contains("\"Name\":\"library\"", json);
            // A leaf entry is expected to serialize with dataTypeName, name, value and
            // valueAsString, in that order.
            Assert.Contains("{\"dataTypeName\":\"String\",\"name\":\"owner\",\"value\":\"Anna\",\"valueAsString\":\"Anna\"}", json);
            // The byte forms must equal the UTF-8 bytes of the matching string forms.
            Assert.Equal(Encoding.UTF8.GetBytes(json), container.GetDataContractJsonBytes());

            string xml = container.GetDataContractXmlString();
            XElement parsed = XElement.Parse(xml);
            Assert.Equal("library", parsed.Element("Name").Value);
            Assert.Contains("<name>owner</name>", xml);
            Assert.Equal(Encoding.UTF8.GetBytes(xml), container.GetDataContractXmlBytes());
        }

        /// <summary>
        /// The second row holds DBNull in Name, so each converter's handling of database nulls can
        /// be checked.
        /// </summary>
        internal static DataTable PeopleTable()
        {
            DataTable table = new DataTable("people");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "Anna");
            table.Rows.Add(2, DBNull.Value);
            return table;
        }

        [Fact]
        public void AdoNetToTree()
        {
            // DataTable2PropertyBag names the bag dataTable, makes one entry per row, and is
            // expected to turn DBNull into an empty string.
            PropertyBag table = ObjProperty.DataTable2PropertyBag(PeopleTable());
            Assert.Equal("dataTable", table.Name);
            Assert.Equal(2, table.Count);
            Assert.Equal("Anna", table[0].Children["Name"].Value);
            Assert.Equal("", table[1].Children["Name"].Value);

            // The reader converter differs from the table one: entries are named row, values are
            // strings, DBNull becomes null, and SourceDataType keeps the column type.
            PropertyBag reader = ObjProperty.DataReader2PropertyBag(PeopleTable().CreateDataReader());
            Assert.Equal(2, reader.Count);
            Assert.Equal("row", reader[1].Name);
            Assert.Equal("2", reader[1].Children["Id"].Value);
            Assert.Null(reader[1].Children["Name"].Value);
            Assert.Equal(typeof(int), reader[1].Children["Id"].SourceDataType);

            using (DataTableReader record = PeopleTable().CreateDataReader())
            {
                // Only the current record is converted, so Read must move onto the first row
                // beforehand. Fields keep column order.
                record.Read();
                PropertyBag fields = ObjProperty.DataReaderCurrentRecord2PropertyBag(record, "rec", null);
                Assert.Equal(new[] { "Id", "Name" }, fields.Select(f => f.Name));
                Assert.Equal("1", fields["Id"].Value);
            }
        }

        [Fact]
        public void FindInTree()
        {
            // The parsed bag is hung under one root entry so that the search methods have a single
            // node to start from.
            ObjProperty root = new ObjProperty("library", null, false) { Children = ParseSample().Bag };
            // Matches on both name and value, so only the second book's id is found. With a null
            // value, name alone matches and both books are found.
            List<ObjProperty> found = root.SearchList("id", "2");
            ObjProperty id = Assert.Single(found);
            Assert.Equal("2", id.Value);
            Assert.Same(id, root.FindItem(id));
            Assert.Equal(2, root.SearchList("book", null).Count);
            // Expected to find both book entries with true and none with false.
            Assert.Equal(2, root.PropertyBagNamedList("book", true).Count);
            Assert.Empty(root.PropertyBagNamedList("book", false));

            // Path joins the names from the root down, each after a backslash.
            ObjProperty child = new ObjProperty("child", root, false);
            Assert.Equal(@"\library\child", child.Path);
            Assert.Equal("Anna", root.Children["owner"].Value);
        }

        /// <summary>
        /// Rejects negative ints and accepts every other value, including non-int ones.
        /// </summary>
        private class RefuseNegative : IPropertyValueValidator
        {
            public bool IsValidValue(ObjProperty sender, object value)
            {
                return !(value is int number && number < 0);
            }
        }

        [Fact]
        public void ReadAndEditValues()
        {
            // A prefixed name is split into XmlnsPrefix and LocalName, while Name keeps the full
            // text.
            ObjProperty property = new ObjProperty("x:count", null, false);
            Assert.Equal("x", property.XmlnsPrefix);
            Assert.Equal("count", property.LocalName);
            Assert.Equal("x:count", property.Name);

            List<string> changed = new List<string>();
            property.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The change is reported both for Value and once with a null property name.
            property.ValueAsInt = 42;
            Assert.Equal(42, property.Value);
            Assert.Contains("Value", changed);
            Assert.Contains(null, changed);
            // After an int is stored, ValueAsString gives null while StringValue formats the
            // number, so the two cannot stand in for each other.
            Assert.True(property.IsNumber());
            Assert.Null(property.ValueAsString);
            Assert.Equal("42", property.StringValue);
            Assert.Equal(42.0, property.ValueAsDouble);

            property.ValueValidator = new RefuseNegative();
            // A value the validator refuses is dropped without an exception, and 42 stays.
            property.Value = -1;
            Assert.Equal(42, property.Value);

            property.ValueAsBoolean = true;
            Assert.True(property.ValueAsBoolean);
            DateTime date = new DateTime(2026, 12, 14, 10, 30, 0);
            property.ValueAsDateTime = date;
            Assert.Equal(date, property.ValueAsDateTime);

            // Enums are stored as numbers. Shade.Dark gives 2, and Monday, built with nest level 8
            // and DayOfWeek as source type, gives 1.
            Assert.Equal(2, new ObjProperty("s", Shade.Dark, "=", null).Value);
            Assert.Equal(1, new ObjProperty("d", DayOfWeek.Monday, true, null, false, 8, false, typeof(DayOfWeek)).Value);

            // A child whose parent is read-only is read-only too.
            ObjProperty parent = new ObjProperty("p", null, false) { IsReadOnly = true };
            Assert.True(new ObjProperty("c", parent, false).IsReadOnly);
        }

        [Fact]
        public void CopyAndFilter()
        {
            PropertyBagContainer container = ParseSample();
            // A null-valued entry without children is the one item ExcludingNullValueItems should
            // drop.
            container.Bag.Add(new ObjProperty("empty", null, false));

            PropertyBagContainer deep = new PropertyBagContainer(container, true);
            PropertyBagContainer shallow = new PropertyBagContainer(container, false);
            Assert.Equal(container.XmlString, deep.XmlString);
            Assert.Equal("library", deep.Name);
            // The deep copy holds new entries and new child bags. The shallow copy holds the very
            // same entries.
            Assert.NotSame(container.Bag[1], deep.Bag[1]);
            Assert.NotSame(container.Bag[1].Children, deep.Bag[1].Children);
            Assert.Same(container.Bag[1], shallow.Bag[1]);

            ObjProperty copy = new ObjProperty(container.Bag["owner"]);
            Assert.Equal("owner", copy.Name);
            Assert.Equal("Anna", copy.Value);

            // The filtered bag keeps the container's name and loses only the null entry, hence
            // Count - 1.
            PropertyBag filtered = container.PropertyBagExcludingNullValueItems;
            Assert.Equal("library", filtered.Name);
            Assert.Null(filtered["empty"]);
            Assert.Equal(container.Bag.Count - 1, filtered.Count);
        }

        [Fact]
        public void DiagnosticDump()
        {
            PropertyBagContainer container = ParseSample();
            // Each level is indented further. Root entries are expected after three spaces, and
            // names inside _docAttributes_ after five.
            string text = DumpText(w => container.Dump(w));
            Assert.StartsWith("Bag container:", text);
            Assert.Contains("   node.name: owner", text);
            Assert.Contains("     node.name: city", text);
            Assert.Contains("node.value: Anna", text);

            // An entry dumped on its own starts at nest level 0, with one space before node.name.
            Assert.Contains(" node.name: owner", DumpText(w => container.Bag["owner"].Dump(w)));

            // A status dump writes the error flag and message first, then the container's dump.
            ServicePropertyBagStatus status = new ServicePropertyBagStatus("done", container);
            string statusText = DumpText(w => status.Dump(w));
            Assert.StartsWith("Is in error: False", statusText);
            Assert.Contains("Message: done", statusText);
            Assert.Contains("node.value: Anna", statusText);
        }

        [Fact]
        public void OperationStatus()
        {
            ObjectStatus status = new ObjectStatus(ObjectTaskStatus.running);
            List<string> changed = new List<string>();
            status.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.True(status.IsRnning);
            Assert.Equal(StatusFinal.ok, status.FinalStatus);

            // AddMessage takes the status of the message before it, so after AddSuccess it is ok
            // and OkMessages counts two of the four.
            status.AddError("failed");
            status.AddWarning("slow");
            status.AddSuccess("half done");
            status.AddMessage("more");
            Assert.True(status.HasErrors && status.HasWarnings && status.HasSuccess);
            Assert.False(status.HasUnknown);
            Assert.Equal("failed", status.ErrorMessages.Single().Message);
            Assert.Equal(2, status.OkMessages.Count);
            Assert.Single(status.WarningMessages);
            Assert.Equal(4, status.MessageList.Count);
            Assert.Contains("HasErrors", changed);

            // Setting Status recomputes FinalStatus and raises a change for it.
            status.Status = ObjectTaskStatus.inError;
            Assert.Equal(StatusFinal.inError, status.FinalStatus);
            Assert.Contains("FinalStatus", changed);

            // Reset empties the message list and leaves the final status unknown.
            status.Reset();
            Assert.Empty(status.MessageList);
            Assert.Equal(StatusFinal.unknown, status.FinalStatus);
        }

        [Fact]
        public void ServiceMessagesAsRestReply()
        {
            PropertyBagContainer container = ParseSample("<answer>42</answer>");
            ServicePropertyBagStatus status = new ServicePropertyBagStatus("done", container);
            // Sets IsInError and replaces the message, so the JSON below carries failed and true.
            status.SetErrorMessage("failed");
            MemoryStream stream = new MemoryStream();
            // The expected member order is IsInError, Message, ResponseOutput, with Bag before
            // Name inside the container. The answer entry has no valueAsString here.
            new DataContractJsonSerializer(typeof(ServicePropertyBagStatus)).WriteObject(stream, status);
            Assert.Equal(
                "{\"IsInError\":true,\"Message\":\"failed\",\"ResponseOutput\":{\"Bag\":[{\"dataTypeName\":\"String\",\"name\":\"answer\",\"value\":\"42\"}],\"Name\":\"answer\"}}",
                Encoding.UTF8.GetString(stream.ToArray()));

            stream = new MemoryStream();
            // A null message is written as JSON null, not left out.
            new DataContractJsonSerializer(typeof(ServiceMessage)).WriteObject(stream, new ServiceMessage(null, false));
            Assert.Equal("{\"IsInError\":false,\"Message\":null}", Encoding.UTF8.GetString(stream.ToArray()));

            ObjectStatus failed = new ObjectStatus(ObjectTaskStatus.inError);
            failed.AddError("boom");
            failed.AddWarning("slow");
            // The copied messages are joined, each followed by CRLF.
            status.CopyObjectStatus(failed);
            Assert.Equal("boom\r\nslow\r\n", status.Message);
        }

        [Fact]
        public void TypeAndXmlHelpers()
        {
            // Generic types are written in C#-like form with short argument names, nested
            // arguments included.
            Assert.Equal("Dictionary<String, List<Int32>>", typeof(Dictionary<string, List<int>>).TypeName());
            Assert.True(typeof(List<int>).IsList());
            Assert.True(typeof(Dictionary<int, int>).IsDictionary());
            Assert.Equal(typeof(int), typeof(int[]).ListOrArrayItemType());
            Assert.Equal(typeof(string), typeof(List<string>).ListOrArrayItemType());

            // Each element is converted to the item type, so the string "1" and the double 2.0
            // both become ints.
            List<int> converted = (List<int>)RefelctionHelpers.ConvertList(new object[] { "1", 2.0 }, typeof(List<int>));
            Assert.Equal(new[] { 1, 2 }, converted);

            // With false, the private Code is left out, and the fact expects declaration order.
            Assert.Equal(new[] { "Name", "Secret", "Home" }, typeof(Customer).GetPropertiesForTypeHierarchy(false).Select(p => p.Name));

            XElement element = XElement.Parse("<a:item xmlns:a=\"urn:x\" />");
            // The prefix comes from the in-scope namespace declaration, joined to the local name
            // with a colon.
            Assert.Equal("a:item", element.NsPrefixedName());
            // Returns the name of the property read at the end of the lambda body.
            Assert.Equal("Status", XObjectInfo.GetPropertyName(() => new ObjectStatus().Status));
        }
    }
}
