/*
 * Connects a measurement's settings, the sweep settings and the test cell settings to bindable
 * properties: the sample thickness and vacuum capacitance controls, the selected test cell, and a
 * formatted estimated measurement time. The constructor stores the inputs, subscribes to change
 * events on the settings objects and on the thickness and capacitance parameters, initializes the
 * settings, builds both controls and computes the first time estimate. After that, each handler
 * recomputes only the affected property, and the property setters raise PropertyChanged for
 * bindings. Dispose detaches the handlers and clears the settings references.
 */
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Measurement = SpectanoAnalyzerSuite.Common.Settings.Measurement;
using SweepSettings = SpectanoAnalyzerSuite.Common.Settings.SweepSettings;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
	/// <summary>
	/// TMeasurement only types the constructor's measurement argument; the instance is kept in the
	/// non-generic Measurement property.
	/// </summary>
	public class MeasurementDataContextBase<TMeasurement> : IDisposable, INotifyPropertyChanged where TMeasurement : Measurement
	{
		#region property changed

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// When the name is omitted, CallerMemberName supplies the calling property's name, so
		/// setters can call this without arguments.
		/// </summary>
		public void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Raise(this, propertyName);

		#region Derived properties

		/// <summary>
		/// Has no backing field of its own, so the SampleThicknessVisualRepresentation setter
		/// raises the change for this name as well.
		/// </summary>
		public bool HasSampleThicknessVisualRepresentation => SampleThicknessVisualRepresentation != null;

		#endregion Derived properties

		#endregion property changed

		#region ctor and dispose

		private bool disposed;

		/// <summary>
		/// If existing, it automatically depends on the MeasurementSettings and thus on the current PC.
		/// </summary>
		private Control samplethicknessvisualrepresentation;

		private Control vacuumcapacitancevisualrepresentation;
		private SweepSettings sweepSettings;
		private Measurement measurement;
		private string totalmeasurementtimeformatted;
		private ITestCell<ITestCellSettings> testcell;
		private MeasurementSettings measurementSettings;

		public Control SampleThicknessVisualRepresentation
		{
			get => samplethicknessvisualrepresentation;
			set
			{
				// Unchanged values return early, so neither notification fires when a handler
				// rebuilds an equal control.
				if (Equals(samplethicknessvisualrepresentation, value)) return;
				samplethicknessvisualrepresentation = value;
				this.OnPropertyChanged(nameof(HasSampleThicknessVisualRepresentation));
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// If existing, it automatically depends on the MeasurementSettings and thus on the current PC.
		/// Leave it to null for user settings.
		/// </summary>
		public Control VacuumCapacitanceVisualRepresentation
		{
			get => vacuumcapacitancevisualrepresentation;
			set
			{
				if (Equals(vacuumcapacitancevisualrepresentation, value)) return;
				vacuumcapacitancevisualrepresentation = value;
				this.OnPropertyChanged();
			}
		}

		public ISpectanoApp SpectanoApplication { get; }

		/// <summary>
		/// The setter is private; the constructor is the only writer shown, and it runs before the
		/// settings events are subscribed.
		/// </summary>
		public SweepSettings SweepSettings { get => sweepSettings; private set { if (Equals(sweepSettings, value)) return; sweepSettings = value; this.OnPropertyChanged(); } }

		public Measurement Measurement
		{
			get => measurement;
			private set
			{
				if (Equals(measurement, value)) return;
				measurement = value;
				this.OnPropertyChanged();
			}
		}

		public TestCellSettings TestCellSettings { get; }

		/// <summary>
		/// The ordinal string comparison means a recalculation that formats to the same text raises
		/// no notification.
		/// </summary>
		public string TotalMeasurementTimeFormatted { get => totalmeasurementtimeformatted; set { if (string.Equals(totalmeasurementtimeformatted, value)) return; totalmeasurementtimeformatted = value; this.OnPropertyChanged();  } }

		public ITestCell<ITestCellSettings> TestCell
		{
			get { return testcell; }
			private set
			{
				if (Equals(testcell, value)) return;
				testcell = value;
				this.OnPropertyChanged();
			}
		}

		public MeasurementSettings MeasurementSettings
		{
			get => measurementSettings;
			private set
			{
				if (Equals(measurementSettings, value)) return;
				measurementSettings = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// SweepSettings and TestCellSettings are subscribed without null checks, so they must be
		/// non-null, while measurement may be null. MeasurementSettings is assigned before
		/// InitializeVisualRepresentation and UpdateEstimatedMeasurementTime because both read it.
		/// </summary>
		public MeasurementDataContextBase(SweepSettings sweepSettings, TMeasurement measurement, TestCellSettings testCellSettings, IFileContainer file, ISpectanoApp spectanoApp, bool isAirReference = false)
		{
			this.SpectanoApplication = spectanoApp;
			this.SweepSettings = sweepSettings;
			this.TestCellSettings = testCellSettings;

			this.Measurement = measurement;
			this.MeasurementSettings = measurement?.Settings;
			if (this.MeasurementSettings != null)
				this.MeasurementSettings.PropertyChanged += MeasurementSettings_PropertyChanged;
			this.SweepSettings.PropertyChanged += SweepSettings_PropertyChanged;
			this.TestCellSettings.PropertyChanged += TestCellSettingOverview_PropertyChanged;
			// Resolves the test cell from the selected settings ID once; later selection changes
			// refresh it in TestCellSettingOverview_PropertyChanged.
			this.TestCell = spectanoApp.GlobalDataManager.Get<TestCellsManager>(true).GetTestCellOrDefault(this.TestCellSettings.SelectedTestCellSettingsId);

			this.InitializeVisualRepresentation(file, isAirReference);

			// Subscribes to whichever thickness and capacitance objects exist after
			// initialization; Dispose later unsubscribes from whichever ones exist at that time.
			if (this.MeasurementSettings?.SampleThickness != null)
				this.MeasurementSettings.SampleThickness.AttributeChanged += this.SampleThickness_AttributeChanged;

			if (this.MeasurementSettings?.VacuumCapacitance != null)
				this.MeasurementSettings.VacuumCapacitance.AttributeChanged += VacuumCapacitance_AttributeChanged;

			// Update the estimated measurement time
			this.UpdateEstimatedMeasurementTime();
		}

		/// <summary>
		/// Rebuilds the capacitance control from the current thickness and the cached TestCell; a
		/// missing settings object or capacitance gives a null control.
		/// </summary>
		private void VacuumCapacitance_AttributeChanged(object sender, EventArgs<TestCellSettingParameterBaseAttribute> e)
			=> VacuumCapacitanceVisualRepresentation = this.MeasurementSettings?.VacuumCapacitance?.GetVisualRepresentation(this.MeasurementSettings?.SampleThickness, this.TestCell);

		/// <summary>
		/// Only TotalSweepTimeFormatted triggers a new estimate, so other sweep edits change the
		/// displayed time only once they also change that property.
		/// </summary>
		private void SweepSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(SweepSettings.TotalSweepTimeFormatted))
				this.UpdateEstimatedMeasurementTime();
		}

		private void SampleThickness_AttributeChanged(object sender, EventArgs<TestCellSettingParameterBaseAttribute> e)
		{
			this.ApplySampleThicknessVisualRepresentation();
		}

		/// <summary>
		/// Yields null when MeasurementSettings is null, which also turns
		/// HasSampleThicknessVisualRepresentation false.
		/// </summary>
		private void ApplySampleThicknessVisualRepresentation()
			=> this.SampleThicknessVisualRepresentation = this.MeasurementSettings?.GetVisualRepresentation();

		private void MeasurementSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Looks the test cell up again by the selected ID instead of reading TestCell; only
			// the VacuumCapacitance case uses it.
			var testCell = this.SpectanoApplication.GlobalDataManager.Get<TestCellsManager>(true).GetTestCellOrDefault(this.TestCellSettings.SelectedTestCellSettingsId);
			switch (e.PropertyName)
			{
				case nameof(MeasurementSettings.SampleThickness):
					this.ApplySampleThicknessVisualRepresentation();
					return;

				case nameof(MeasurementSettings.VacuumCapacitance):
					if (this.MeasurementSettings?.VacuumCapacitance != null)
					{
						var sampleThickness = this.MeasurementSettings?.SampleThickness;
						this.VacuumCapacitanceVisualRepresentation = this.MeasurementSettings?.VacuumCapacitance?.GetVisualRepresentation(sampleThickness, testCell);
					}
					else
						this.VacuumCapacitanceVisualRepresentation = null;
					return;

				// Both properties feed the time estimate; any property name not listed here is
				// ignored.
				case nameof(MeasurementSettings.IsNoiseSuppressionImproved):
				case nameof(MeasurementSettings.DepolarizationTime):
					this.UpdateEstimatedMeasurementTime();
					break;
			}
		}

		/// <summary>
		/// Any property change on the test cell settings re-resolves TestCell and rebuilds the
		/// thickness control; the capacitance control is not rebuilt here.
		/// </summary>
		private void TestCellSettingOverview_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.TestCell = this.SpectanoApplication.GlobalDataManager.Get<TestCellsManager>(true).GetTestCellOrDefault(this.TestCellSettings.SelectedTestCellSettingsId);
			this.ApplySampleThicknessVisualRepresentation();
		}

		/// <summary>
		/// For an air reference the settings are initialized without test cell settings and both
		/// controls are cleared. Otherwise the selected cell's settings are passed in and both
		/// controls are built.
		/// </summary>
		private void InitializeVisualRepresentation(IFileContainer file, bool isAirReference)
		{
			var testCellsManager = this.SpectanoApplication.GlobalDataManager.Get<TestCellsManager>(true);
			if (isAirReference)
			{
				this.MeasurementSettings?.Initialize(this.SweepSettings, null, file, testCellsManager);
				this.SampleThicknessVisualRepresentation = null;
				this.VacuumCapacitanceVisualRepresentation = null;
				return;
			}

			var testCell = testCellsManager.GetTestCellOrDefault(this.TestCellSettings.SelectedTestCellSettingsId);
			this.MeasurementSettings?.Initialize(this.SweepSettings, testCell.Settings, file, testCellsManager);
			// The parameter objects are initialized after their owning settings, with the same
			// test cells manager.
			this.MeasurementSettings?.SampleThickness?.Initialize(testCellsManager);
			this.MeasurementSettings?.VacuumCapacitance?.Initialize(testCellsManager);
			// set visual representation
			this.ApplySampleThicknessVisualRepresentation();
			if (this.MeasurementSettings?.VacuumCapacitance != null)
			{
				var sampleThickness = this.MeasurementSettings?.SampleThickness;
				this.VacuumCapacitanceVisualRepresentation = this.MeasurementSettings?.VacuumCapacitance?.GetVisualRepresentation(sampleThickness, testCell);
			}
			else
				this.VacuumCapacitanceVisualRepresentation = null;
		}

		/// <summary>
		/// The estimate is computed only when the sweep has no errors, has start and stop
		/// frequencies, and has at least one sampling point; otherwise it stays zero. For a non-PDC
		/// sweep the depolarization time is forced to 0 and a selector matching the TimeInfo ID
		/// "Depolarization" goes to GetTotalTime; for a PDC sweep the stored time is used (null
		/// becomes 0) and the selector is null. Example: a non-PDC sweep with DepolarizationTime 60
		/// converts with 0.
		/// </summary>
		private void UpdateEstimatedMeasurementTime()
		{
			TimeSpan totalMeasurementTime = TimeSpan.Zero;
			try
			{
				if (this.SweepSettings.HasErrors == false && this.SweepSettings.StartFrequency.HasValue && this.SweepSettings.StopFrequency.HasValue && this.SweepSettings.SamplingPoints.Any())
				{
					double depolarizationTime = this.MeasurementSettings.DepolarizationTime ?? 0;
					var selectTimeInfoFunc = (Func<TimeInfo, bool>)null;

					if (this.SweepSettings?.IsPdc != true)
					{
						depolarizationTime = 0;
						selectTimeInfoFunc = (TimeInfo t) => t.ID == "Depolarization";
					}

					var measurement = this.SweepSettings?.Convert(depolarizationTime, this.MeasurementSettings.RecordDepolarizationData, this.MeasurementSettings.IsNoiseSuppressionImproved);
					if (measurement != null)
						totalMeasurementTime = MeasurementTimes.GetTotalTime(measurement.MeasurementSetup, selectTimeInfoFunc);
				}
			}
			catch
			{
				// Any exception, including one raised while reading MeasurementSettings, yields
				// zero. The rounding and formatting below still run, so the shown text is always
				// replaced.
				totalMeasurementTime = TimeSpan.Zero;
			}
			// Rounds the time before formatting, so small differences that round to the same value
			// produce the same text and no notification.
			totalMeasurementTime = TimeCalculation.Round(totalMeasurementTime);
			TotalMeasurementTimeFormatted = totalMeasurementTime.Format();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops.
			if (!this.disposed)
			{
				this.disposed = true;
				if (disposing)
				{
					// Detach the events
					if (this.MeasurementSettings != null)
						this.MeasurementSettings.PropertyChanged -= MeasurementSettings_PropertyChanged;
					// TestCellSettings and SweepSettings are detached unconditionally, as they
					// were attached in the constructor.
					this.TestCellSettings.PropertyChanged -= TestCellSettingOverview_PropertyChanged;
					this.SweepSettings.PropertyChanged -= SweepSettings_PropertyChanged;
					if (this.MeasurementSettings?.SampleThickness != null)
						this.MeasurementSettings.SampleThickness.AttributeChanged -= this.SampleThickness_AttributeChanged;
					if (this.MeasurementSettings?.VacuumCapacitance != null)
						this.MeasurementSettings.VacuumCapacitance.AttributeChanged -= VacuumCapacitance_AttributeChanged;

					// These properties are cleared only after detaching, because the detach steps
					// read MeasurementSettings; the private setters also notify bindings of the
					// null values.
					this.MeasurementSettings = null;
					this.Measurement = null;
				}
			}
		}
		#endregion ctor and dispose
	}
}
