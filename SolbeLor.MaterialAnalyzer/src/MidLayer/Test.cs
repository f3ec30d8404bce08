using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer
{
    /// <summary>
    /// A test handed to the measurement task handler. It tells its owner when the device accepted
    /// its configuration (with the sequence id the device assigned) and when it ran to the end.
    /// </summary>
    [Serializable]
    public class Test : SolbeLor.SpectanoEngine.Data.Test
    {
        [NonSerialized]
        private readonly Action onCompleted;

        [NonSerialized]
        private readonly Action<int> onSequenceIdSent;

        [NonSerialized]
        private object relatedObject;

        public Test(string name, Action onCompleted, Action<int> onSequenceIdSent)
            : base(name)
        {
            this.onCompleted = onCompleted;
            this.onSequenceIdSent = onSequenceIdSent;
        }

        /// <summary>
        /// The caller's object this test was made for.
        /// </summary>
        public object RelatedObject
        {
            get { return relatedObject; }
            set { relatedObject = value; }
        }

        /// <summary>
        /// Called once the configuration is in the device under the given sequence id.
        /// </summary>
        public void PerformConfigurationSentToHardware(int measurementSequenceId)
        {
            onSequenceIdSent?.Invoke(measurementSequenceId);
        }

        /// <summary>
        /// Called when the measurement of this test has run to its end.
        /// </summary>
        public void PerformCompleation()
        {
            onCompleted?.Invoke();
        }
    }
}
