/*
 * Holds one named test: a comment, a collection of measurement results that links back to this
 * test, a measurement setup that produces template measurements, and an optional link to an owning
 * Tests collection. That link supplies the test object, the list index and the siblings. Setters
 * that alter data call SetValueChanged, which sets a dirty flag and raises ChangeStatusChanged,
 * and ResetChangeStatus clears the flag. Construction and copying both end with a reset, so a new
 * or copied test reads as unchanged. Dispose detaches all event handlers and disposes the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SolbeLor.SpectanoEngine.Common.Cryptography;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Engine;


namespace SolbeLor.SpectanoEngine.Data
{
    [DataContract]
    [Serializable]
    public class TestBase : IMeasurementSetupContainer, IDisposable
    {
		#region Private fields

	    /// <summary>
	    /// Dirty flag, set by SetValueChanged and cleared by ResetChangeStatus; it is not a
	    /// DataMember, so data-contract output leaves it out.
	    /// </summary>
	    private bool hasChanged;

	    [NonSerialized]
	    private bool disposed;

	    [DataMember(Name = "TestName", Order = 1)]
		private string testName;

		[DataMember(Name = "Comment", Order = 2)]
		private string comment;

		[DataMember(Name = "MeasurementResults", Order = 4)]
		private MeasurementCollection measurementResults = new MeasurementCollection();

        [DataMember(Name = "MeasurementSetup", Order = 8)]
        private MeasurementSetup measurementSetup =
            MeasurementSetup.CreateDefaultSetup();

		/// <summary>
		/// Owning collection; it is not a DataMember, and it is attached through the internal
		/// constructor, SetTestCollection or the Tests setter.
		/// </summary>
		private Tests testCollection;

	    public delegate void ChangeStatusChangedHandler(EventArgs e);
        public delegate void NameChangedHandler(EventArgs e);

		/// <summary>
		/// The field target marks the event's backing delegate as non-serialized, so subscribers
		/// are not serialized along with the test.
		/// </summary>
		[field: NonSerialized]
		public event NameChangedHandler TestNameChanged = null;

        [field: NonSerialized]
		public event ChangeStatusChangedHandler ChangeStatusChanged = null;

		#endregion

        #region Constructors

		public TestBase()
		{
			measurementResults.ParentTest = this;
			try
			{
				// The reset afterwards makes a new test read as unchanged; if creating the
				// templates throws, the results are replaced by an empty collection whose parent
				// link the MeasurementResults getter fills in later.
				measurementResults.AddRange(measurementSetup.CreateTemplates());
				ResetChangeStatus();
			}
			catch
			{
				measurementResults = new MeasurementCollection();
			}
		}


		public TestBase(string name)
		    : this()
		{
		    testName = name;
		}


		internal TestBase(string name, Tests testCollection) 
			: this(name)
		{
			this.testCollection = testCollection;
		}

        #endregion
        #region Public methods

		/// <summary>
		/// Template measurements count too, so a test that only has templates still reports data.
		/// </summary>
		public bool ContainsData()
		{
			return
				measurementResults.Count > 0 ||
				!string.IsNullOrEmpty(comment);
		}

        #endregion
        #region Public properties

		public string Name
		{
			get { return testName; }
			set 
			{
				// The dirty flag is set only on a real change, but TestNameChanged is raised on
				// every assignment.
				if (testName != value)
				{
					SetValueChanged();
					this.testName = value;
				}
				RaiseNameChanged();
			}
		}

		public TestObject TestObject
		{
			get { return testCollection.TestObject; }
		}

		public Tests Tests
		{
			get { return testCollection; }
			set { testCollection = value; }
		}

        public string Comment
        {
            get { return comment; }
            set 
            {
                if (comment != value)
                {
                    comment = value;
                    SetValueChanged();
                }
            }
        }

		public MeasurementCollection MeasurementResults
		{
			get 
			{
				// Repairs a null collection or a missing parent link, such as the empty collection
				// left by the constructor's fallback path.
				if (measurementResults == null) 
					measurementResults = new MeasurementCollection();
				if (measurementResults.ParentTest == null) 
					measurementResults.ParentTest = this;
				return measurementResults;
			}
			set 
			{
				measurementResults = value;
				measurementResults.ParentTest = this;
				SetValueChanged();
			}
		}

        public MeasurementCollection NonEmptyMeasurementResults
        {
            get
            {
                // Builds a new collection of only the measurements that have data; the stored
                // collection is not changed.
                if (measurementResults.Any(m => m.HasData))
                    return new MeasurementCollection(measurementResults.Where(m => m.HasData));

                return new MeasurementCollection();
            }
        }

		public bool IsMeasurementDataAvailable
		{
			// Template measurements are counted, so a freshly built test that holds templates
			// reports true.
			get { return measurementResults.Count > 0; }
		}

        public MeasurementSetup MeasurementSetup
        {
            get { return measurementSetup; }
            set { this.measurementSetup = value; }
        }
		
		/// <summary>
		/// Returns true if at least one of the measurement results contains
		/// either an absorption curve or a scattering curve.
		/// </summary>
		public bool CurvesAvailable
		{
			get { return measurementResults.CurvesAvailable; }
		}
		
		public int ListIndex
		{
			get
			{
				// The result is -1 when the test is detached or when the collection does not
				// contain it.
				if (testCollection != null)
					return testCollection.IndexOf(this);
				
				return -1;
			}
		}

		/// <summary>
		/// Returns null if this.TestCollection is null or if there is no next sibling.
		/// </summary>
		public TestBase NextSibling
		{
			get 
			{
				if (testCollection == null)
					return null;
		
				int listIndex = ListIndex;
	
				// For example, with three tests and this one at index 2, the check 2 >= 3 - 1
				// holds, so there is no next sibling.
				if (listIndex == -1 || listIndex >= testCollection.Count - 1)
					return null;
		
				return testCollection[listIndex + 1] ;
			}
		}

		/// <summary>
		/// Returns null if this.TestCollection is null or if there is no previous sibling.
		/// </summary>
		public TestBase PreviousSibling
		{
			get
			{
				if (testCollection == null)
					return null;

				int listIndex = ListIndex;

				// Covers both -1, meaning not found, and 0, meaning the first item.
				if (listIndex <= 0)
					return null;

				return testCollection[listIndex - 1];
			}
		}
		
		/// <returns>A copy of this object without templates.</returns>
		public virtual TestBase GetCopyWithoutTemplates()
		{
			// The whole object is cloned and templates are dropped from the copy only; the
			// original keeps its templates.
			TestBase testCopy = ObjectCloner.Clone<TestBase>(this);
            testCopy.MeasurementResults.RemoveAll(measurement => measurement.IsTemplate);
			testCopy.ResetChangeStatus();
			return testCopy;
		}

        #endregion
        #region Internal properties

		internal string CurrentCheckSum
		{
			// The checksum is computed over the whole object on every read and is not cached.
			get { return Md5CheckSum.Get(this); }
		}

        #endregion
        #region Internal methods

		internal void SetTestCollection(Tests testCollection)
		{
			this.testCollection = testCollection;
		}

        #endregion

        #region Measurement templates

        public IEnumerable<Measurement> AddTemplates()
        {
            // This overload uses the test's own setup, while the one-argument overload takes
            // another setup.
            return AddTemplates(measurementSetup, true);
        }


        public IEnumerable<Measurement> AddTemplates(MeasurementSetup setup)
        {
            return AddTemplates(setup, false);
        }


        public IEnumerable<Measurement> AddTemplates(
            MeasurementSetup setup, bool insertAtTop)
        {
            IEnumerable<Measurement> tempateMeasurements =
                setup.CreateTemplates();
            // The created templates are placed in front of the existing results, and the same
            // sequence is returned to the caller.
            measurementResults.InsertRange(0, tempateMeasurements);

            return tempateMeasurements;
        }


        public bool HasTemplate
        {
            get { return measurementResults.Any(m => m.IsTemplate); }
        }

		#endregion

        public override string ToString()
        {
            // A detached test shows only its name; an attached one appends the object type and the
            // quoted object name.
            if (testCollection == null)
                return testName;

            return testName + " (" + testCollection.TestObject.ObjectType + " \"" +
                testCollection.TestObject.Name + "\")";
        }


        protected internal void SetValueChanged()
		{
			// Raises ChangeStatusChanged on every call, even when the flag was already set.
			hasChanged = true;
			RaiseChangeStatusChanged();
		}
		
		public bool HasChanged
		{
			get { return hasChanged; }
		}
		
		public void ResetChangeStatus()
	    {
		    // Also raises the event, so listeners are told when the flag is cleared as well as
		    // when it is set.
		    hasChanged = false;
            RaiseChangeStatusChanged();
	    }

        protected virtual void RaiseNameChanged()
        {
            if (TestNameChanged != null)
            {
				TestNameChanged(EventArgs.Empty);
            }
        }

		protected virtual void RaiseChangeStatusChanged()
		{
			if (ChangeStatusChanged != null)
			{
				ChangeStatusChanged(EventArgs.Empty);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Managed cleanup runs at most once and only when disposing is true; the flag is set
			// in either case.
			if (!this.disposed)
			{
				if (disposing)
				{
					ChangeStatusChanged = null;
					TestNameChanged = null;
					measurementResults.Dispose();
				}
			}

			this.disposed = true;
		}

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion
    }



}
