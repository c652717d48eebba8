using System;
using System.Collections.Generic;
using System.Linq;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    public class Tagged
    {
        public List<string> Tags { get; set; } = new List<string> { "a", "b" };
        public List<int> Nums { get; set; } = new List<int> { 3, 4 };
    }

    /// <summary>
    /// Rules under the object-to-tree jobs: which types are expanded and how values are taken.
    /// </summary>
    public class ObjectTreeRuleTests
    {
        private const string ListType = "System.Collections.Generic.List`1";

        [Fact]
        public void ForceIncludedTypeIsExpandedUntilRemoved()
        {
            Assert.False(ObjProperty.IsSystemType(typeof(List<string>)));
            string xml = PropertyBagContainer.ParseObject(new Tagged(), null).XmlString;
            Assert.Contains("<String>a</String>", xml);
            Assert.Contains("\"name\":\"Tags\",\"children\":", PropertyBagContainer.ParseObject(new Tagged(), null).GetDataContractJsonString());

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
            PropertyBagContainer container = PropertyBagContainer.ParseObject(new Tagged(), null);
            Assert.Contains("<Nums><Int32>3</Int32><Int32>4</Int32></Nums>", container.XmlString.Replace("\n", "").Replace(" ", ""));
            Assert.Contains("{\"dataTypeName\":\"Int32\",\"name\":\"Int32\",\"value\":3}", container.GetDataContractJsonString());
        }
    }
}
