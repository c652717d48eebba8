/*
 * Fixes the mapping from each task status to a final status, how message statuses and change
 * notifications follow from Add calls, Status and Reset, and edge cases of the type and reflection
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using dorsato.root;
using dorsato.ToolBox;
using Xunit;

namespace dorsato.ToolBox.Tests
{
    /// <summary>
    /// A List subclass, to check that ConvertList builds the requested type rather than a plain
    /// List.
    /// </summary>
    public class IntList : List<int> { }

    public class BaseItem
    {
        public string Name { get; set; } = "base";
    }

    /// <summary>
    /// Hides the base Name with an int. The hierarchy lookup is expected to return only this one.
    /// </summary>
    public class DerivedItem : BaseItem
    {
        public new int Name { get; set; } = 1;
    }

    /// <summary>
    /// Rules under the operation status and the type and XML helpers.
    /// </summary>
    public class StatusAndHelperRuleTests
    {
        [Fact]
        public void FinalStatusOfEachTaskStatus()
        {
            Dictionary<ObjectTaskStatus, StatusFinal> expected = new Dictionary<ObjectTaskStatus, StatusFinal>
            {
                { ObjectTaskStatus.initialized, StatusFinal.ok },
                { ObjectTaskStatus.running, StatusFinal.ok },
                { ObjectTaskStatus.started, StatusFinal.ok },
                { ObjectTaskStatus.success, StatusFinal.ok },
                { ObjectTaskStatus.inError, StatusFinal.inError },
                { ObjectTaskStatus.partialError, StatusFinal.warning },
                { ObjectTaskStatus.unknown, StatusFinal.unknown },
            };
            // Every enum value is looked up, so a new ObjectTaskStatus without an entry here fails
            // with KeyNotFoundException.
            foreach (ObjectTaskStatus status in Enum.GetValues<ObjectTaskStatus>())
                Assert.Equal(expected[status], new ObjectStatus(status).FinalStatus);
            Assert.Equal(StatusFinal.ok, new ObjectStatus().FinalStatus);
        }

        [Fact]
        public void MessagesAndNotifications()
        {
            ObjectStatus status = new ObjectStatus();
            // With no earlier message, AddMessage gets unknown. After the warning it takes
            // warning.
            status.AddMessage("first");
            Assert.Equal(StatusFinal.unknown, status.MessageList[0].Status);
            status.AddWarning("slow");
            status.AddMessage("again");
            Assert.Equal(StatusFinal.warning, status.MessageList[2].Status);

            List<string> changed = new List<string>();
            status.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting initialized on a fresh status raises nothing, and Reset raises only a single
            // null-named change.
            status.Status = ObjectTaskStatus.initialized;
            Assert.Empty(changed);
            status.Reset();
            Assert.Equal(new string[] { null }, changed);

            ObjectStatusMessageList list = new ObjectStatusMessageList();
            // Null entries are ignored by the list.
            list.Add(null);
            Assert.Empty(list);
        }

        [Fact]
        public void TypeNames()
        {
            Assert.Equal("Func<Int32, Boolean>", typeof(Func<int, bool>).TypeName());
            Assert.Equal("Nullable<Int32>", typeof(int?).TypeName());
            Assert.Equal("List<String>", typeof(List<string>).TypeName());
            Assert.Equal("Customer", typeof(Customer).TypeName());
        }

        [Fact]
        public void ConvertListAndPropertyHierarchy()
        {
            IntList list = Assert.IsType<IntList>(RefelctionHelpers.ConvertList(new object[] { "3", 4L }, typeof(IntList)));
            Assert.Equal(new[] { 3, 4 }, list);
            // A target type that is not a list gives null.
            Assert.Null(RefelctionHelpers.ConvertList(new object[] { 1 }, typeof(string)));

            PropertyInfo name = Assert.Single(typeof(DerivedItem).GetPropertiesForTypeHierarchy(false));
            Assert.Equal(typeof(int), name.PropertyType);

            // A lambda ending in a method call rather than a property gives null.
            Assert.Null(XObjectInfo.GetPropertyName(() => new ObjectStatus().ToString()));
        }
    }
}
