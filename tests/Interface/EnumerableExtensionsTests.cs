/*
 * Pins down edge cases of the enumerable helpers on IIdentifiable items: And and Or over an empty
 * list, Lookup and GetIndex by ID including an ID that is absent, and IsUnique on duplicate IDs,
 * distinct IDs and a null array.
 */
using System.Collections.Generic;
using LabBench.Interface;
using Xunit;

namespace LabBench.Tests.Interface
{
    public class EnumerableExtensionsTests
    {
        private class Item : IIdentifiable
        {
            public string ID { get; set; }
        }

        [Fact]
        public void AndOfNothingIsTrueAndOrOfNothingIsFalse()
        {
            var nothing = new List<bool>();

            Assert.True(nothing.And(b => b));
            Assert.False(nothing.Or(b => b));
        }

        [Fact]
        public void AMissingIDLooksUpAsNull()
        {
            var items = new[] { new Item { ID = "a" }, new Item { ID = "b" } };

            Assert.Same(items[1], items.Lookup<Item>("b"));
            Assert.Null(items.Lookup<Item>("c"));
            // GetIndex is zero-based, so "b", the second item, is at 1.
            Assert.Equal(1, items.GetIndex("b"));
        }

        [Fact]
        public void DuplicateIDsAreNotUniqueAndNullIs()
        {
            Assert.False(new[] { new Item { ID = "a" }, new Item { ID = "a" } }.IsUnique());
            Assert.True(new[] { new Item { ID = "a" }, new Item { ID = "b" } }.IsUnique());
            // A null array counts as unique rather than failing.
            Assert.True(((Item[])null).IsUnique());
        }
    }
}
