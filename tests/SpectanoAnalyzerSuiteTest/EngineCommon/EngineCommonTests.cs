/*
 * Four independent checks on engine helpers: a serialization round trip that binds the engine's
 * own types inside generic collections but refuses foreign ones, adding to collections that cannot
 * grow, cloning of Interval boundary flags, and unit lookup by symbol with an optional dimension.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.EngineCommon
{
    /// <summary>
    /// The engine's common helpers: serialization, object helpers, intervals and units.
    /// </summary>
    public class EngineCommonTests
    {
        [Fact]
        public void DataWithoutABinderBindsOwnTypesAndCollectionsAndRefusesOtherTypes()
        {
            var intervals = new Dictionary<string, List<Interval>> { { "range", new List<Interval> { new Interval(1, 2) } } };

            var copy = ObjectSerialization.DeSerialize<Dictionary<string, List<Interval>>>(ObjectSerialization.Serialize(intervals));

            Assert.Equal(2, copy["range"][0].UpperBoundary);
            byte[] other = ObjectSerialization.Serialize(new StringBuilder("text"));
            // StringBuilder is not one of the types DeSerialize binds, so it throws even with
            // object as the target type.
            Assert.Throws<SerializationException>(() => ObjectSerialization.DeSerialize<object>(other));
        }

        [Fact]
        public void AddingToACollectionWithoutAddHandsBackACopyWithTheNewItem()
        {
            object array = new[] { new Item() };
            // An array cannot grow, so the ref argument is replaced by a new array one element
            // longer. The returned item is its last element.
            var addedToArray = ObjectHelpers.AddCollectionMember(ref array);
            var items = Assert.IsType<Item[]>(array);
            Assert.Equal(2, items.Length);
            Assert.Same(addedToArray, items[1]);

            object readOnly = new ReadOnlyCollection<Item>(new List<Item> { new Item() });
            // A ReadOnlyCollection is replaced by a List holding the old items plus the new one.
            var addedToReadOnly = ObjectHelpers.AddCollectionMember(ref readOnly);
            var list = Assert.IsType<List<Item>>(readOnly);
            Assert.Equal(2, list.Count);
            Assert.Same(addedToReadOnly, list[1]);
        }

        [Fact]
        public void ClonedIntervalKeepsItsExcludedBoundaries()
        {
            // Lower boundary excluded, upper boundary included; the clone must keep both flags.
            var interval = new Interval(1, false, 2, true);

            var clone = ObjectCloner.Clone(interval);

            Assert.False(clone.LowerBoundaryIncluded);
            Assert.True(clone.UpperBoundaryIncluded);
        }

        [Fact]
        public void UnitIsFoundByItsBareSymbolAndDimension()
        {
            Assert.Equal("Celsius", UnitInfo.GetUnitInfoBySymbol("°C").UnitName);
            Assert.Equal("Meter", UnitInfo.GetUnitInfoBySymbol("m", "Length").UnitName);
            // A symbol paired with a dimension it does not belong to gives an empty UnitInfo, not
            // null.
            Assert.True(UnitInfo.GetUnitInfoBySymbol("K", "Length").IsEmpty);
        }

        /// <summary>
        /// An empty element type for AddCollectionMember to create new instances of.
        /// </summary>
        public class Item
        {
        }
    }
}
