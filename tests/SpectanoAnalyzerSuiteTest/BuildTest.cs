using Xunit;

namespace SpectanoAnalyzerSuiteTest
{
    public class BuildTest
    {
        [Fact]
        public void ResourceLibraryLoads()
        {
            Assert.Equal("SpectanoAnalyzerSuite.ResourceLibrary", typeof(SpectanoAnalyzerSuite.ResourceLibrary.CommonMessages).Assembly.GetName().Name);
        }
    }
}
