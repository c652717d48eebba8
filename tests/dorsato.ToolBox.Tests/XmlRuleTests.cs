/*
 * xUnit tests for PropertyBagContainer.ParseXml and for ToXmlstring output. They cover a text-only
 * root, including the start element's siblings, cancelled, null or malformed input, and escaping,
 * empty elements and prefixes when writing.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    /// <summary>
    /// Rules under the XML jobs: parsing and writing.
    /// </summary>
    public class XmlRuleTests
    {
        [Fact]
        public void RootLeafIsTheElementText()
        {
            // A root holding only text becomes one property whose value is that text.
            ObjProperty answer = Assert.Single(JobTests.ParseSample("<answer>42</answer>").Bag);
            Assert.Equal("answer", answer.Name);
            Assert.Equal("42", answer.Value);
        }

        [Fact]
        public void SiblingsAreReadOnlyWhenAsked()
        {
            XElement first = XElement.Parse("<r><a><x>1</x></a><b>2</b></r>").Element("a");
            // With true, sibling b from the parent appears next to x from the start element's own
            // content.
            PropertyBagContainer withSiblings = PropertyBagContainer.ParseXml(first, true, null);
            Assert.Equal("2", withSiblings.Bag["b"].Value);
            Assert.Equal("1", withSiblings.Bag["x"].Value);

            PropertyBagContainer alone = PropertyBagContainer.ParseXml(first, false, null);
            // With false only the start element's content is kept, and the indexer gives null for
            // a missing name.
            Assert.Null(alone.Bag["b"]);
            Assert.Single(alone.Bag);
        }

        [Fact]
        public void CancelledOrBadInputGivesEmptyContainer()
        {
            // The token is already cancelled, so the container still takes its name from the root
            // but reads no entries.
            PropertyBagContainer cancelled = PropertyBagContainer.ParseXml(
                new MemoryStream(Encoding.UTF8.GetBytes(JobTests.SampleXml)), true, null, new CancellationToken(true));
            Assert.Equal("library", cancelled.Name);
            Assert.Empty(cancelled.Bag);

            Assert.Empty(PropertyBagContainer.ParseXml((Stream)null, true, null).Bag);
            // Malformed XML yields an empty bag and a null name instead of throwing.
            PropertyBagContainer malformed = JobTests.ParseSample("<a><b></a>");
            Assert.Empty(malformed.Bag);
            Assert.Null(malformed.Name);
        }

        [Fact]
        public void OutputRules()
        {
            Assert.Equal("<q>&quot;a&lt;b&quot;</q>", new ObjProperty("q", "\"a<b\"", "=", null).ToXmlstring());
            // An empty string is written as a self-closing element.
            Assert.Equal("<e/>", new ObjProperty("e", "", "=", null).ToXmlstring());

            ObjProperty prefixed = new ObjProperty("x:count", null, false) { Value = "1" };
            Assert.Equal("<x:count>1</x:count>", prefixed.ToXmlstring());
            // With these arguments the "x:" prefix is dropped from the tag.
            Assert.Equal("<count>1</count>", prefixed.ToXmlstring(false, 0, true));

            PropertyBagContainer container = JobTests.ParseSample("<r a=\"1\"><book id=\"1\"/><note>n</note></r>");
            // The root's own attribute is not written, book keeps id as an XML attribute, and the
            // siblings are joined with no wrapper.
            Assert.Equal("<book id=\"1\"/><note>n</note>", container.Bag.ToXmlstring());
        }
    }
}
