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
            // Cloned as Test so the copy keeps the derived type, then template measurements are
            // dropped and the change flag cleared so the copy starts out unchanged.
            Test testCopy = ObjectCloner.Clone<Test>(this);
            testCopy.MeasurementResults.RemoveAll(measurement => measurement.IsTemplate);
            testCopy.ResetChangeStatus();
            return testCopy;
        }


        /// <summary>
        /// Raised when the configuration of this test was sent to the device, with the sequence id
        /// the device runs it under.
        /// </summary>
        [field: NonSerialized]
        public event Action<int> ConfigurationSentToHardware;

        /// <summary>
        /// Raised when the measurement of this test ran to its end.
        /// </summary>
        [field: NonSerialized]
        public event Action Completed;

        public void PerformConfigurationSentToHardware(int sequenceId)
        {
            ConfigurationSentToHardware?.Invoke(sequenceId);
        }

        public void PerformCompleation()
        {
            Completed?.Invoke();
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
