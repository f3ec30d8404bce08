using System;
using System.Collections.ObjectModel;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// The tests of a test object. A test added here knows this collection (its siblings and
    /// its test object).
    /// </summary>
    [Serializable]
    public class Tests : Collection<TestBase>
    {
        private readonly TestObject testObject;

        public Tests(TestObject testObject)
        {
            this.testObject = testObject;
        }

        public TestObject TestObject
        {
            get { return testObject; }
        }

        protected override void InsertItem(int index, TestBase item)
        {
            base.InsertItem(index, item);
            item.SetTestCollection(this);
        }
    }
}
