using SolbeLor.SpectanoEngine.Data;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.EngineData
{
    /// <summary>
    /// The engine's test objects with their child objects and tests, and the relative humidity of
    /// the insulation taken from the moisture table.
    /// </summary>
    public class TestObjectAndHumidityTests
    {
        [Fact]
        public void ClonedTestObjectHasChildrenAndTestsOfItsOwn()
        {
            var transformer = new TestObjectTransformer("T1");
            transformer.AddChildTestObject("Bushing", TestObject.Type.Bushing);
            transformer.AddTest(new Test("First"));

            var clone = (TestObject)transformer.Clone();
            clone.AddChildTestObject("Cable", TestObject.Type.Cable);
            clone.AddTest(new Test("Second"));

            Assert.Single(transformer.ChildTestObjects);
            Assert.Single(transformer.Tests);
            Assert.Equal(new[] { "Bushing", "Cable" }, new[] { clone.ChildTestObjects[0].Name, clone.ChildTestObjects[1].Name });
            Assert.Same(clone, clone.ChildTestObjects[0].ParentTestObject);
            Assert.Same(transformer, transformer.ChildTestObjects[0].ParentTestObject);
            Assert.Equal(2, clone.Tests.Count);
            Assert.Same(clone, clone.Tests[0].TestObject);
            Assert.Same(transformer, transformer.Tests[0].TestObject);
        }

        [Fact]
        public void HumidityBetweenTableRowsAndColumnsIsInterpolatedInBoth()
        {
            // Table: 1 % at 0 °C 1.17, at 10 °C 1.45; 1.5 % at 0 °C 2.14, at 10 °C 2.66. At 1.1 %
            // that is 1.364 and 1.692, and at 4 °C 1.364 + 0.4 * 0.328 = 1.495.
            Assert.Equal(1.5, RelativeHumidityCalculation.GetRelativeHumidity(1.1, 4), 2);
        }
    }
}
