/*
 * A serializable test type with no state of its own; its constructors pass straight to TestBase,
 * and its copy method clones it as Test so the copy keeps this type.
 */
using System;
using System.Runtime.Serialization;

using SolbeLor.SpectanoEngine.Common.Data;


namespace SolbeLor.SpectanoEngine.Data
{
	[Serializable]
	[DataContract]
    public class Test : TestBase
	{
        public Test()
			: base()
		{
		}


        public Test(string name)
			: base(name)
		{
		}


        /// <returns>A copy of this object without templates.</returns>
        public override TestBase GetCopyWithoutTemplates()
        {
            Test testCopy = ObjectCloner.Clone<Test>(this);
            // Templates are removed from the clone only, and the change flag is then cleared so
            // the copy starts out unmodified.
            testCopy.MeasurementResults.RemoveAll(measurement => measurement.IsTemplate);
            testCopy.ResetChangeStatus();
            return testCopy;
        }


        internal Test(string name, Tests testCollection)
            : base(name, testCollection)
        {
        }


        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
        }
	}
}
