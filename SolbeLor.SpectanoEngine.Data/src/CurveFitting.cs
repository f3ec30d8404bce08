/*
 * Fits a model dielectric response to a measured curve by grid search over moisture, spacer and
 * barrier fractions and oil conductivity, scoring each trial by the mean squared difference of
 * log10 tan delta. Reference curves are resampled to the measured frequencies and interpolated for
 * temperature and moisture, and each trial builds a model curve from them, scales it to the
 * measured curve and stores its error in currentValues. CalculateFitting runs the stages in a
 * fixed order: a reset with an initial oil search, moisture scans on the lower and upper moisture
 * sections when moisture is fitted, a geometry scan, then a narrowed joint search around those
 * results. Every stage mutates the shared currentValues and restarts from the startParameters
 * snapshot, while bestValues keeps the best joint result. The asynchronous entry points run that
 * sequence on a BackgroundWorker and report progress and improvements one at a time through the
 * otherEventPending flag.
 */
using System;
using System.Collections.Generic;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Data.Properties;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Data
{
  /// <summary>
  /// Implements the whole fitting process.
  /// </summary>
  public class CurveFitting
  {

    #region delegates

    /// <summary>
    /// Handler types for the events below; the model-curve handler gets no sender argument.
    /// </summary>
    public delegate void CurveFittingParameterlessHandler(object sender, System.EventArgs e);
    public delegate void CalculationProgressHandler(object sender, CurveFitting.FittingProgressEventArgs e);
    public delegate void CurveFittingImprovementHandler(object sender, CurveFitting.FittingStateEventArgs e);
    public delegate void ModelCurveChangedHandler(EventArgs e);

    #endregion

    #region nested classes

    /// <summary>
    /// Progress snapshot carrying a step count, an optional iteration and the time elapsed since a
    /// reference time.
    /// </summary>
    public class FittingProgressEventArgs : EventArgs
    {
      #region attributes

      private int currentStep;
      private int iteration;
      private TimeSpan timeNeeded;

      #endregion

      #region ctor's

      public FittingProgressEventArgs(int currentStep, int totalSteps, DateTime referenceTime) : 
        this(currentStep, totalSteps, 0, referenceTime) { }

      /// <summary>
      /// Both constructors assign this from their totalSteps argument.
      /// </summary>
      private int totalSteps = 100;
      public FittingProgressEventArgs(int currentStep, int totalSteps, int iteration, DateTime referenceTime)
      {
        this.currentStep = currentStep;
        this.totalSteps = totalSteps;
        // Measured when the event object is built, so it reflects the moment of the report.
        timeNeeded = DateTime.Now - referenceTime;
        this.iteration = iteration;
      }

      #endregion

      #region properties

      public int CurrentStep
      {
        get { return currentStep; }
      }

      public int TotalNumberOfSteps
      {
        get { return totalSteps; }
      }

      public int PercentCompleted
      {
        // Integer truncation of the ratio, e.g. step 40 of 100 gives 40 and step 1 of 3 gives 33.
        get { return (int)(100.0 * currentStep / totalSteps); }
      }
      
      public int Iteration
      {
        get { return iteration; }
      }

      public DateTime TimeNeeded
      {
        // Returns a DateTime whose tick count equals the elapsed span, so for spans under a day
        // its time-of-day part reads as the duration.
        get { return DateTime.FromBinary(timeNeeded.Ticks); }
      }

      #endregion

    }

    /// <summary>
    /// Improvement notice carrying the parameter set and the curve; it travels as the user state of
    /// a ReportProgress call with percentage -1.
    /// </summary>
    public class FittingStateEventArgs : EventArgs
    {

      public readonly AssessmentData Parameters;
      public readonly FdsCurve Curve;

      public FittingStateEventArgs(AssessmentData parameters, FdsCurve curve)
      {
        // Both fields take the ObjectCloner.Clone results, not the passed references.
        Parameters = ObjectCloner.Clone<AssessmentData>(parameters);
        Curve = ObjectCloner.Clone<FdsCurve>(curve);
      }
    }

    #endregion

    #region read-only fields

    /// <summary>
    /// Grid step sizes: moisture advances by 0.1, barriers and spacers by 0.02;
    /// RecalculateInterpolatedCurves also passes 1/moistureStep, which is 10, as the moisture
    /// resolution.
    /// </summary>
    protected readonly double moistureStep = 0.1;
    protected readonly double barriersStep = 0.02;
    protected readonly double spacersStep = 0.02;
    /// <summary>
    /// Every search loop that tests this stops once the error drops to 1e-12 or below.
    /// </summary>
    protected readonly double perfectMatchDifference = 1e-12;
    protected readonly int condOrderCalculationArea = 1;
    /// <summary>
    /// In CalculateOverall the spread between the lower and upper moisture results is multiplied by
    /// this to get the half-width of the final moisture window.
    /// </summary>
    protected readonly double moistureCalculationFactor = 2.0;
    /// <summary>
    /// Squared differences at frequencies inside the importantPart section count eight times in
    /// CalculateError.
    /// </summary>
    protected readonly double importantPartWeight = 8;
    protected readonly CurvePart.PartType importantPart = CurvePart.PartType.MoistureLower;
    /// <summary>
    /// Lower bound for that half-width, so the final moisture window spans at least 2.0 before
    /// clipping.
    /// </summary>
    protected readonly double minMoistureCalculationArea = 1.0;
    /// <summary>
    /// The decade search for oil conductivity walks exponents from -8 down to -16, that is nine
    /// trials.
    /// </summary>
    protected readonly int condOrderStart = -8;
    protected readonly int condOrderEnd = -16;
    
    #endregion

    #region fields

    /// <summary>
    /// Section whose error drives the conductivity refits inside CalculateOverall.
    /// </summary>
    protected CurvePart.PartType importantPartForOilCalculation = CurvePart.PartType.Oil;
    /// <summary>
    /// Smallest multiplier tried in the second stage of the conductivity search.
    /// </summary>
    protected double minOilMag = 0.35;
    /// <summary>
    /// Half-width of the barrier and spacer windows that CalculateOverall opens around the geometry
    /// scan result.
    /// </summary>
    protected double barriersCalculationArea = 0.2;
    protected double spacersCalculationArea = 0.2;
    protected double permittivity = SolbeLor.SpectanoEngine.Data.Properties.Settings.Default.Permittivity;

    /// <summary>
    /// Working parameter set: every trial writes its moisture, geometry and conductivity here, and
    /// RecalculateModelCurve writes the resulting error into it.
    /// </summary>
    protected AssessmentData currentValues;
    /// <summary>
    /// Best joint result of CalculateOverall; BestModelCurve and the improvement events are built
    /// from it.
    /// </summary>
    protected AssessmentData bestValues;

    protected FdsCurve modelCurveCorrected;
    protected FdsCurve measuredCurveOriginal;
    /// <summary>
    /// Measured curve after temperature correction; error calculation and section detection use
    /// this one.
    /// </summary>
    protected FdsCurve measuredCurveCorrected;
    /// <summary>
    /// Reference curves resampled to the measured frequencies and interpolated for the current
    /// temperature and moisture; the model curve is built from them.
    /// </summary>
    protected FdsCurves interpolatedCurves;
    protected FdsCurves referenceCurves;
    protected string currentDatabase;

    protected double temperatureDelta;

    /// <summary>
    /// The worker sets this before each ReportProgress and OnProgressChanged clears it, so at most
    /// one report waits in the queue at a time.
    /// </summary>
    protected bool otherEventPending;
    /// <summary>
    /// Captured at the start of OnDoFitting; they keep their default false on the synchronous
    /// paths, so no report is sent there.
    /// </summary>
    protected bool raiseImprovementEvent;
    protected bool raiseProgressEvent;

    /// <summary>
    /// Frequency ranges of the sections detected in the measured curve, keyed by part type;
    /// CalculateError takes its intervals from here.
    /// </summary>
    protected Dictionary<CurvePart.PartType, CurveSection> curveSections = new Dictionary<CurvePart.PartType, CurveSection>();

    protected BackgroundWorker backgroundWorker;
    protected bool suspendRecalculation;

    protected DateTime calculationStartTime;

    /// <summary>
    /// Frequency range handed to the model calculation; a size of zero makes RecalculateModelCurve
    /// take it from the first reference curve.
    /// </summary>
    protected Interval errorCalculationFrequencyRange;

    /// <summary>
    /// Results of the single-parameter stages, which CalculateOverall centres its windows on.
    /// </summary>
    protected double bestMoistureLower;
    protected double bestMoistureUpper;
    protected double bestSpacers;
    protected double bestBarriers;

    /// <summary>
    /// Parameter snapshot taken by ResetForCalculation; each stage resets currentValues from it
    /// before scanning.
    /// </summary>
    protected AssessmentData startParameters;
    #endregion

    #region events

    //starting and abortion (ended) of the whole CurveFitting process.
    public event CurveFittingParameterlessHandler FittingStarted;
    public event CurveFittingParameterlessHandler FittingCompleted;

    //a event that informs about the fitting process (the alias is to present info about current position within the fitting.
    public event CalculationProgressHandler FittingProgress;

    public event CurveFittingImprovementHandler FittingImprovement;
    /// <summary>
    /// Each Raise method invokes its event only when a handler is attached.
    /// </summary>
    private void RaiseCurveFittingStarted()
    {
      if (FittingStarted != null)
      {
        FittingStarted(this, EventArgs.Empty);
      }
    }
    private void RaiseCurveFittingCompleted()
    {
      if (FittingCompleted != null)
      {
        FittingCompleted(this, EventArgs.Empty);
      }
    }
    private void RaiseFittingProgress(int currentStep, int totalNumberOfSteps)
    {
      if (FittingProgress != null)
      {
        // The elapsed time in the event is measured from calculationStartTime.
        FittingProgress(this, new FittingProgressEventArgs(currentStep, totalNumberOfSteps, calculationStartTime));
      }
    }

    private void RaiseFittingProgress(int currentStep, int totalNumberOfSteps, int iteration)
    {
      if (FittingProgress != null)
      {
        FittingProgress(this, new FittingProgressEventArgs(currentStep, totalNumberOfSteps, iteration, calculationStartTime));
      }
    }

    private void RaiseFittingImprovement(FittingStateEventArgs fittingState)
    {
      if (FittingImprovement != null)
      {
        FittingImprovement(this, fittingState);
      }
    }

    public event ModelCurveChangedHandler ModelCurveChanged;
    /// <summary>
    /// Called after every model recalculation, so during a fitting it fires on the worker thread
    /// once per trial.
    /// </summary>
    private void RaiseModelCurveChanged()
    {
      if (ModelCurveChanged != null)
      {
        ModelCurveChanged(EventArgs.Empty);
      }
    }
    #endregion

    #region ctor

    /// <summary>
    /// Creates the CurveFitting instance with default parameters.
    /// </summary>
    public CurveFitting()
    {
      // Loads the reference curves and wires the worker; Init throws ApplicationException when no
      // reference curves can be loaded.
      Init();
    }


    #endregion

    #region main methods
    
    #region fitting
    /// <summary>
    /// Stage order matters: ResetForCalculation sets the snapshot and the error sentinel every scan
    /// relies on, and CalculateOverall needs the best values the earlier scans leave behind.
    /// Progress is reported at 20, 40, 60 and 100 percent; the 20 is skipped when moisture is not
    /// fitted.
    /// </summary>
    protected void CalculateFitting()
    {
      ResetForCalculation();

      //calculate different combinations
      if (currentValues.AutoMoisture)
      {
        CalculateBestMoistureLower();
        ReportProgress(20);

        CalculateBestMoistureUpper();
      }

      ReportProgress(40);
      CalculateBestGeometry();

      ReportProgress(60);
      CalculateOverall();

      ReportProgress(100);


    }

    /// <summary>
    /// Walks the points of c1 that fall inside the section, looks up c2 at the same frequency and
    /// averages the squared log10 tan delta differences. Example: 0.01 against 0.02 gives a
    /// difference of about -0.301 and a square of about 0.0906, or about 0.725 inside the important
    /// section. Unknown means the whole curve. A requested section that was not detected throws,
    /// and the callers catch this and fall back to the whole curve.
    /// </summary>
    protected double CalculateError(FdsCurve c1, FdsCurve c2, CurvePart.PartType partType)
    {
      if (partType != CurvePart.PartType.Unknown && !curveSections.ContainsKey(partType))
      {
        throw new Exception("Curve part could not be found");
      }

      
      double error = 0;
      int pointsInInterval = 0;

      // Unknown maps to an interval from zero to double.MaxValue, which takes in every point.
      Interval calculationInterval = partType == CurvePart.PartType.Unknown ? 
                                     new Interval(0, double.MaxValue) : 
                                     new Interval(curveSections[partType].StartX, curveSections[partType].EndX);


      Interval importantInterval = null;
      if (curveSections.ContainsKey(importantPart))
      {
        //there is an "important" part in the curve
        importantInterval = new Interval(curveSections[importantPart].StartX, curveSections[importantPart].EndX);
      }

      for (int i = 0; i < c1.Count; i++)
      {
        FdsCurveValue cv1 = c1[i];
        if (calculationInterval.Includes(cv1.Frequency))
        {
          FdsCurveValue cv2 = c2.GetValueAtFrequency(cv1.Frequency);

          // A negative tan delta gives NaN here, and the NaN check below leaves that point out of
          // both the sum and the count.
          double dif = Math.Log10(cv1.TangentDelta) - Math.Log10(cv2.TangentDelta);
          dif = dif * dif;

          if (importantInterval != null && importantInterval.Includes(cv1.Frequency))
          {
            dif *= importantPartWeight;
          }
          
          if (!(double.IsNaN(dif)))
          {
            error += dif;
            pointsInInterval++;
          }


        }
      }
      // When no point counts, 0.0/0 yields NaN; since every comparison with NaN is false, such a
      // trial never becomes a best.
      return error / pointsInInterval;
    }



    /// <summary>
    /// Scans moisture in 0.1 steps across the overlap of the user range and the reference range,
    /// scoring each trial on the MoistureLower section, and keeps the moisture with the least error
    /// in bestMoistureLower. Geometry and conductivity stay at the start snapshot throughout.
    /// </summary>
    protected void CalculateBestMoistureLower()
    {
      currentValues.Spacers = startParameters.Spacers;
      currentValues.Barriers = startParameters.Barriers;
      currentValues.CalculatedMoisture = startParameters.CalculatedMoisture;
      currentValues.OilConductivity = startParameters.OilConductivity;

      double moistureArea1Start =
        Math.Max(currentValues.AutoMoisture ? currentValues.MoistureMin : currentValues.CalculatedMoisture, ReferenceCurves.MoistureMin);
      double moistureArea1End =
        Math.Min(currentValues.AutoMoisture ? currentValues.MoistureMax : currentValues.CalculatedMoisture, ReferenceCurves.MoistureMax);

      double leastError = double.MaxValue;

      // The loop can run because ResetForCalculation left CalculatedError at double.MaxValue; it
      // ends early once a trial reaches the perfect-match threshold.
      for (double i = moistureArea1Start; i <= moistureArea1End && currentValues.CalculatedError > perfectMatchDifference; i = i + moistureStep)
      {
        currentValues.CalculatedMoisture = i;

        try
        {
          RecalculateModelCurve(CurvePart.PartType.MoistureLower);
        }
        catch
        {
          // Any exception from the section-based trial, such as the missing-section one, is
          // retried with the whole-curve error.
          RecalculateModelCurve();
        }

        // Strict comparison, so on equal errors the lowest moisture is kept.
        if (currentValues.CalculatedError < leastError)
        {
          bestMoistureLower = i;
          leastError = currentValues.CalculatedError;
        }
      }
    }


    /// <summary>
    /// Nested grid with spacers outside and barriers inside, scored on the Geometry section. A
    /// fixed parameter collapses to its single start value. For example, a range of 0.1 to 0.3 for
    /// both gives about 11 by 11 trials. Moisture stays at the start snapshot, not at the moisture
    /// scan results.
    /// </summary>
    protected void CalculateBestGeometry()
    {
      currentValues.Spacers = startParameters.Spacers;
      currentValues.Barriers = startParameters.Barriers;
      currentValues.CalculatedMoisture = startParameters.CalculatedMoisture;
      currentValues.OilConductivity = startParameters.OilConductivity;

      double barrierMax =
        currentValues.AutoBarriers ? currentValues.BarriersMax : currentValues.Barriers;
      double barrierMin =
        currentValues.AutoBarriers ? currentValues.BarriersMin : currentValues.Barriers;
      double spacerMin =
        currentValues.AutoSpacers ? currentValues.SpacersMin : currentValues.Spacers;
      double spacerMax =
        currentValues.AutoSpacers ? currentValues.SpacersMax : currentValues.Spacers;

      double leastError = double.MaxValue;

      for (double s = spacerMin; s <= spacerMax && currentValues.CalculatedError > perfectMatchDifference; s = s + spacersStep)
      {
        for (double b = barrierMin; b <= barrierMax && currentValues.CalculatedError > perfectMatchDifference; b = b + barriersStep)
        {
          currentValues.Spacers = s;
          currentValues.Barriers = b;


          try
          {
            RecalculateModelCurve(CurvePart.PartType.Geometry);
          }
          catch
          {
            RecalculateModelCurve();
          }

          if (currentValues.CalculatedError < leastError)
          {
            bestSpacers = s;
            bestBarriers = b;
            leastError = currentValues.CalculatedError;
          }
        }
      }
    }

    /// <summary>
    /// Same scan as the lower-moisture one, scored on the MoistureUpper section; its loop has no
    /// perfect-match exit, so it always covers the whole range.
    /// </summary>
    protected void CalculateBestMoistureUpper()
    {
      currentValues.Spacers = startParameters.Spacers;
      currentValues.Barriers = startParameters.Barriers;
      currentValues.CalculatedMoisture = startParameters.CalculatedMoisture;
      currentValues.OilConductivity = startParameters.OilConductivity;


      double moistureArea2Start =
        Math.Max(currentValues.AutoMoisture ? currentValues.MoistureMin : currentValues.CalculatedMoisture, ReferenceCurves.MoistureMin);
      double moistureArea2End =
        Math.Min(currentValues.AutoMoisture ? currentValues.MoistureMax : currentValues.CalculatedMoisture, ReferenceCurves.MoistureMax);

      double leastError = double.MaxValue;

      for (double i = moistureArea2Start; i <= moistureArea2End; i = i + moistureStep)
      {
        currentValues.CalculatedMoisture = i;

        try
        {
          RecalculateModelCurve(CurvePart.PartType.MoistureUpper);
        }
        catch
        {
          RecalculateModelCurve();
        }

        if (currentValues.CalculatedError < leastError)
        {
          bestMoistureUpper = i;
          leastError = currentValues.CalculatedError;
        }
      }
    }

    /// <summary>
    /// Two-stage search for oil conductivity on the given section. The first stage tries the
    /// decades 1e-8 down to 1e-16. The second scans multipliers of the best decade from minOilMag
    /// to 5, in steps of 0.01 below 1 and 0.1 above. With best decade 1e-12 and minOilMag 0.35 it
    /// tries 3.5e-13 to about 5e-12. A section that was not detected in the measured curve is
    /// replaced by the whole curve, as the other searches fall back to.
    /// </summary>
    protected void CalculateBestOilConductivity(CurvePart.PartType partType)
    {
      if (!curveSections.ContainsKey(partType))
        partType = CurvePart.PartType.Unknown;
      double difMin = double.MaxValue;

      double scalarBase, scalar;
      // scalarBase starts at 1e-8, so it keeps that value if no trial beats double.MaxValue.
      scalarBase = scalar = Math.Pow(10, condOrderStart);
      int exponent;
      for (exponent = condOrderStart; exponent >= condOrderEnd; exponent--)
      {
        scalar = Math.Pow(10, exponent);

        currentValues.OilConductivity = scalar;

        // No try/catch is needed here, because a missing section was already replaced by Unknown.
        RecalculateModelCurve(partType);


        if (currentValues.CalculatedError < difMin)
        {
          scalarBase = scalar;
          difMin = currentValues.CalculatedError;
        }
      }

      scalar = scalarBase;

      // The error floor restarts, so the best multiplier of the second stage replaces scalarBase
      // on its own score.
      difMin = double.MaxValue;

      double testMag = minOilMag;
      while (testMag <= 5)
      {
        currentValues.OilConductivity = scalar * testMag;
        RecalculateModelCurve(partType);

        if (currentValues.CalculatedError < difMin)
        {
          scalarBase = scalar * testMag;
          difMin = currentValues.CalculatedError;
        }

        // From 0.35 this gives 65 steps up to 1 and 40 steps from 1 to 5, roughly 105 trials.
        testMag += testMag < 1 ? 0.01 : 0.1;
      }

      // Leaves currentValues holding the chosen conductivity together with its model curve and
      // error.
      currentValues.OilConductivity = scalarBase;
      RecalculateModelCurve(partType);

    }

    /// <summary>
    /// Final joint search over moisture, barriers and spacers inside windows around the earlier
    /// results, refitting oil conductivity for each moisture when conductivity is fitted. It
    /// records every improvement in bestValues and reports it, and it can be cancelled between
    /// spacer trials.
    /// </summary>
    protected void CalculateOverall()
    {
      double moistureArea1Start;
      double moistureArea1End;

      if (currentValues.AutoMoisture)
      {
        // Example: lower 2.0 and upper 3.0 give a spread of 1, a centre of 2.5 and a half-width of
        // 2, so the window is 0.5 to 4.5 before clipping. Equal results of 3.0 give a spread of 0,
        // raised to the minimum of 1.0, so the window is 2.0 to 4.0.
        double moistureArea = Math.Max(bestMoistureUpper, bestMoistureLower) - Math.Min(bestMoistureUpper, bestMoistureLower);
        double moistureAreaCenter = Math.Min(bestMoistureUpper, bestMoistureLower) + moistureArea / 2;
        moistureArea *= moistureCalculationFactor;

        if (moistureArea < minMoistureCalculationArea)
        {
          moistureArea = minMoistureCalculationArea;
        }

        moistureArea1Start = Math.Max(Math.Max(moistureAreaCenter - moistureArea, currentValues.MoistureMin), ReferenceCurves.MoistureMin);
        moistureArea1End = Math.Min(Math.Min(moistureAreaCenter + moistureArea, currentValues.MoistureMax), ReferenceCurves.MoistureMax);
      }
      else
      {
        moistureArea1Start = moistureArea1End = currentValues.CalculatedMoisture;
      }


      double barriersStart;
      double barriersEnd;

      //determine the frame for barrier calculation
      if (currentValues.AutoBarriers)
      {
        // A best result of 0.3 gives a window of 0.1 to 0.5, clipped to the user's barrier bounds;
        // spacers below follow the same rule.
        barriersStart = Math.Max(bestBarriers - barriersCalculationArea, currentValues.BarriersMin);
        barriersEnd = Math.Min(bestBarriers + barriersCalculationArea, currentValues.BarriersMax);
      }
      else
      {
        barriersStart = barriersEnd = currentValues.Barriers;
      }

      double spacersStart;
      double spacersEnd;

      //determine the frame for spacer calculation
      if (currentValues.AutoSpacers)
      {
        spacersStart = Math.Max(bestSpacers - spacersCalculationArea, currentValues.SpacersMin);
        spacersEnd = Math.Min(bestSpacers + spacersCalculationArea, currentValues.SpacersMax);
      }
      else
      {
        spacersStart = spacersEnd = currentValues.Spacers;
      }

      // The start snapshot carries CalculatedError double.MaxValue, so the first trial always
      // counts as an improvement.
      bestValues = startParameters.Clone() as AssessmentData;

      for (double moisture = moistureArea1Start; moisture <= moistureArea1End && bestValues.CalculatedError > perfectMatchDifference; moisture += moistureStep)
      {
        if (currentValues.AutoConductivity)
        {
          // The conductivity refit uses the geometry of the best joint result so far, starting
          // from the start snapshot.
          currentValues.Spacers = bestValues.Spacers;
          currentValues.Barriers = bestValues.Barriers;
          currentValues.CalculatedMoisture = moisture;


          CalculateBestOilConductivity(importantPartForOilCalculation);
        }



        for (double barriers = barriersStart; barriers <= barriersEnd && bestValues.CalculatedError > perfectMatchDifference; barriers += barriersStep)
        {
          // A barrier fraction of exactly 1.0 is tried once, with no spacers and zero
          // conductivity, scored on the whole curve instead of the spacer loop.
          if (barriers == 1.0)
          {
            currentValues.CalculatedMoisture = moisture;
            currentValues.Spacers = 0;
            currentValues.Barriers = 1.0;
            currentValues.OilConductivity = 0;
            RecalculateModelCurve();


            if (currentValues.CalculatedError < bestValues.CalculatedError)
            {
              bestValues = currentValues.Clone() as AssessmentData;
              // The improvement carries bestValues and a model curve rebuilt from them.
              ReportImprovement(new FittingStateEventArgs(bestValues, BestModelCurve));
            }
          }
          
          else
          {

            for (double spacers = spacersStart;
              spacers <= spacersEnd && bestValues.CalculatedError > perfectMatchDifference;
              spacers += spacersStep)
            {
              currentValues.CalculatedMoisture = moisture;
              currentValues.Spacers = spacers;
              currentValues.Barriers = barriers;

              RecalculateModelCurve();

              if (currentValues.CalculatedError < bestValues.CalculatedError)
              {
                bestValues = currentValues.Clone() as AssessmentData;
                ReportImprovement(new FittingStateEventArgs(bestValues, BestModelCurve));
              }

              // Cancellation is only checked here; on cancel the best values are restored and the
              // final conductivity refit is skipped.
              if (CheckForPendingCancellation())
              {
                return;
              }

            }

          }
        }
      }

      // Only currentValues receives the refined conductivity below; bestValues keeps the
      // conductivity from the grid.
      currentValues = bestValues.Clone() as AssessmentData;
      if (currentValues.AutoConductivity)
      {
        CalculateBestOilConductivity(importantPartForOilCalculation);
      }

    }

    #endregion

    #region parameterhandling
    /// <summary>
    /// Resets parameters that need to be reset after setting particular parameters
    /// </summary>
    protected void ResetForCalculation()
    {
      // With the flag set, every fitted parameter is reset to its default starting point before
      // the snapshot is taken.
      CheckForInvalidParameters(true);

      currentValues.CalculatedError = double.MaxValue;

      if (currentValues.AutoConductivity)
      {
        // Initial conductivity fit on the Oil section using the reset geometry and moisture; it
        // overwrites CalculatedError.
        CalculateBestOilConductivity(CurvePart.PartType.Oil);
        
      }

      // Restores the sentinel so the scan loops enter and bestValues in CalculateOverall starts
      // from the worst error.
      currentValues.CalculatedError = double.MaxValue;
      startParameters = ObjectCloner.Clone<AssessmentData>(currentValues);
      // The stage results return to zero; the moisture ones stay zero when moisture is not fitted,
      // and CalculateOverall ignores them then.
      bestBarriers = bestSpacers = bestMoistureLower = bestMoistureUpper = 0;
    }

    /// <summary>
    /// Replaces NaN parameters with defaults and, when resetForCalculation is true, also every
    /// parameter that is about to be fitted. The geometry default is the middle of its range, e.g.
    /// 0.1 to 0.5 gives 0.3; conductivity starts at 1e-8 and moisture at the higher of the user and
    /// reference minimums.
    /// </summary>
    protected void CheckForInvalidParameters(bool resetForCalculation)
    {
      if (double.IsNaN(currentValues.Barriers) || (resetForCalculation && currentValues.AutoBarriers))
      {
        currentValues.Barriers = currentValues.BarriersMin + (currentValues.BarriersMax - currentValues.BarriersMin) / 2;
      }

      if (double.IsNaN(currentValues.Spacers) || (resetForCalculation && currentValues.AutoSpacers))
      {
        currentValues.Spacers = currentValues.SpacersMin + (currentValues.SpacersMax - currentValues.SpacersMin) / 2;
      }

      if (double.IsNaN(currentValues.OilConductivity) || (resetForCalculation && currentValues.AutoConductivity))
      {
        currentValues.OilConductivity = Math.Pow(10, condOrderStart);
      }

      if (double.IsNaN(currentValues.CalculatedMoisture) || (resetForCalculation && currentValues.AutoMoisture))
      {
        currentValues.CalculatedMoisture = Math.Max(currentValues.MoistureMin, ReferenceCurves.MoistureMin);
      }

    }
    #endregion

    #region Initialization
    protected void Init()
    {
      // Unlock is called before Get.
      ReferenceCurves.Unlock();

      referenceCurves = ReferenceCurves.Get();
      currentDatabase = ReferenceCurves.DefaultDatabaseName;
      if (referenceCurves == null)
      {
        throw new ApplicationException("Unable to load the reference curves.");
      }
      // Default parameter set until SetParameters supplies one; bestValues starts from it.
      currentValues = new AssessmentData(20, 0.2, 0.2, 1.0, 0.0);
      bestValues = new AssessmentData(currentValues);

      interpolatedCurves = new FdsCurves();


      modelCurveCorrected = null;
      measuredCurveOriginal = null;



      // A zero-size range makes the first recalculation take the frequency span of the first
      // reference curve.
      errorCalculationFrequencyRange = new Interval(0, 0);


      // Cancellation is enabled for AbortFitting and progress reporting for ReportProgress and
      // ReportImprovement; ProgressChanged and RunWorkerCompleted run through the synchronization
      // context captured at RunWorkerAsync.
      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.WorkerReportsProgress = true;

      backgroundWorker.DoWork += new DoWorkEventHandler(OnDoFitting);
      backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnFittingCompleted);
    }
    #endregion

    #region Temperature and moisture

    /// <summary>
    /// Rebuilds the interpolated curves from the reference curves in three steps: resample to the
    /// measured frequencies, interpolate to the temperature, then interpolate moisture at 10 steps
    /// per unit. Temperatures above the reference maximum are clamped and written back to
    /// currentValues; there is no lower clamp.
    /// </summary>
    protected void RecalculateInterpolatedCurves()
    {
      interpolatedCurves = referenceCurves.Clone() as FdsCurves;

      if (currentValues.Temperature > TemperatureMaximum)
      {
        currentValues.Temperature = TemperatureMaximum;
      }

      if (MeasuredCurveWithTemperatureCorrection != null && MeasuredCurveWithTemperatureCorrection.Count > 0)
      {
        List<double> fList = MeasuredCurveWithTemperatureCorrection.GetFrequencyList();

        // The keys are copied first so the curves are replaced outside the enumeration of Keys.
        List<string> keyList = new List<string>();

        foreach (string key in interpolatedCurves.Keys)
        {
          keyList.Add(key);
        }

        for (int i = 0; i < keyList.Count; i++)
        {
          interpolatedCurves[keyList[i]] = interpolatedCurves[keyList[i]].FrequencyInterpolation(fList);
        }
      }

      //interpolate temperature and moisture
      interpolatedCurves.TemperatureInterpolation(currentValues.Temperature);
      interpolatedCurves.MoistureInterpolation(currentValues.Temperature, (short)(1 / moistureStep));

      // Marks the best result as no longer matching the rebuilt curves.
      bestValues.MoistureCalculated = false;
    }

    #endregion

    #region temperature correction
    /// <summary>
    /// Shifts the measured curve by the difference of reciprocal absolute temperatures between the
    /// stated and the shifted temperature. Example: 20 °C with a delta of 5 gives 1/298.16 -
    /// 1/293.16, about -5.72e-5. A zero delta uses the original curve as it is, and a missing curve
    /// leaves any previous correction in place.
    /// </summary>
    protected void CalculateTemperatureCorrection()
    {
      if (measuredCurveOriginal == null)
      {
        return;
      }

      if (temperatureDelta == 0)
      {
        measuredCurveCorrected = measuredCurveOriginal;
        return;
      }

      double deltaApparantTemperature = 1.0 / (273.16 + currentValues.Temperature + temperatureDelta) -
                                        1.0 / (273.16 + currentValues.Temperature);

      measuredCurveCorrected = measuredCurveOriginal.TemperatureCorrection(deltaApparantTemperature, DataModels.ActivationEnergyPressboard);
    }

    #endregion

    #region [BackgroundWorker] fitting process

    /// <summary>
    /// RunWorkerCompleted also fires after an exception or a cancellation; e.Error is not examined,
    /// so FittingCompleted is raised in every case.
    /// </summary>
    protected void OnFittingCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      RaiseCurveFittingCompleted();
    }

    /// <summary>
    /// A negative percentage marks an improvement report, any other value a progress step; clearing
    /// the flag releases the worker to send the next report.
    /// </summary>
    protected void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      if (e.ProgressPercentage < 0)
      {
        RaiseFittingImprovement(e.UserState as FittingStateEventArgs);
      }
      else
      {
        RaiseFittingProgress(e.ProgressPercentage, 100);
      }

      otherEventPending = false;
    }

    protected void OnDoFitting(object sender, DoWorkEventArgs e)
    {


      // Subscriptions are sampled once; handlers attached later in the run get no reports.
      raiseImprovementEvent = FittingImprovement != null;
      raiseProgressEvent = FittingProgress != null;


      if (measuredCurveOriginal == null || measuredCurveOriginal.Count == 0)
      {
        // The exception ends the worker and reaches OnFittingCompleted through e.Error.
        throw new InvalidOperationException("There is no measured curve!");
      }

      CalculateFitting();

      // Waits until the last queued report is handled, so FittingCompleted follows it.
      while (otherEventPending)
      {
        Thread.Sleep(30);
      }
    }
    #endregion

    #region recalculation related methods

    protected void RecalculateModelCurve()
    {
      RecalculateModelCurve(CurvePart.PartType.Unknown);
    }

    /// <summary>
    /// Builds a model curve from the interpolated curves for the current parameters, scales it to
    /// the measured curve and scores it on the given section. It returns without any work while
    /// recalculation is suspended or no interpolated curves exist, and then CalculatedError keeps
    /// its previous value.
    /// </summary>
    protected void RecalculateModelCurve(CurvePart.PartType partType)
    {
      if (suspendRecalculation || interpolatedCurves == null || interpolatedCurves.Count == 0)
      {
        return;
      }


      if (errorCalculationFrequencyRange.SizeOfInterval == 0)
      {
        FdsCurve reference = referenceCurves[0];
        errorCalculationFrequencyRange.SetRange(reference[0].Frequency, reference[reference.Count - 1].Frequency);
      }


      FdsCurve modelCurveOriginal;
      modelCurveOriginal = interpolatedCurves.CalculatedCurve(currentValues.Temperature, currentValues.CalculatedMoisture,
                                                              currentValues.Spacers, currentValues.Barriers,
                                                              currentValues.OilConductivity,
                                                              errorCalculationFrequencyRange, 
                                                              permittivity);



      CalculateCorrectedModelCurve(modelCurveOriginal);

      // Without a measured curve no error is computed and CalculatedError is left unchanged.
      if (MeasuredCurveWithTemperatureCorrection != null)
      {
        currentValues.CalculatedError = CalculateError(modelCurveCorrected, MeasuredCurveWithTemperatureCorrection, partType);
      }



      RaiseModelCurveChanged();


    }

    /// <summary>
    /// Scales the whole model curve by the ratio of the measured to the model real permittivity at
    /// the last point, which is the highest frequency of the sorted measured curve. Example: 4.4
    /// against 4.0 gives a factor of 1.1 for every point. Without a measured curve the factor is 1.
    /// </summary>
    protected void CalculateCorrectedModelCurve(FdsCurve modelCurveOriginal)
    {
      double epsilonRef;

      if (MeasuredCurveWithTemperatureCorrection != null && MeasuredCurveWithTemperatureCorrection.Count > 0)
      {
        epsilonRef = MeasuredCurveWithTemperatureCorrection[MeasuredCurveWithTemperatureCorrection.Count - 1].Epsilon1 /
                 modelCurveOriginal[modelCurveOriginal.Count - 1].Epsilon1;
      }
      else
      {
        epsilonRef = 1;
      }

      modelCurveCorrected = new FdsCurve();
      foreach (FdsCurveValue cv in modelCurveOriginal)
      {
        modelCurveCorrected.Add(new FdsCurveValue(cv.Frequency, cv.Epsilon * epsilonRef));
      }

      if (measuredCurveOriginal != null)
      {
        // Goes through the property setter, which clamps negative values to zero.
        GeometricalCapacitance = MeasuredCurveWithTemperatureCorrection.C0 / permittivity;
      }
    }

    protected double CalculateError(FdsCurve c1, FdsCurve c2)
    {
      return CalculateError(c1, c2, CurvePart.PartType.Unknown);
    }


    /// <summary>
    /// On a pending cancel, makes the best values current again and rebuilds the model curve, so
    /// ModelCurve and CurrentParameters show the best state.
    /// </summary>
    protected bool CheckForPendingCancellation()
    {
      if (backgroundWorker.CancellationPending)
      {
        currentValues = bestValues.Clone() as AssessmentData;
        RecalculateModelCurve();

        return true;
      }

      return false;
    }

    /// <summary>
    /// Polls every 60 ms until the previous report has been handled, then queues this one; nothing
    /// is sent when no progress handler was attached at start.
    /// </summary>
    protected void ReportProgress(int progressInPercent)
    {
      if (raiseProgressEvent)
      {
        while (otherEventPending)
        {
          Thread.Sleep(60);
        }

        otherEventPending = true;
        backgroundWorker.ReportProgress(progressInPercent);
      }
    }

    /// <summary>
    /// Same handshake as ReportProgress, polling every 30 ms and sending -1 with the improvement as
    /// user state.
    /// </summary>
    protected void ReportImprovement(FittingStateEventArgs improvementInfo)
    {
      if (raiseImprovementEvent)
      {
        while (otherEventPending)
        {
          Thread.Sleep(30);
        }

        otherEventPending = true;
        backgroundWorker.ReportProgress(-1, improvementInfo);
      }
    }


    #endregion
    #endregion

    #region properties

    #region Settings

    public CurvePart.PartType ImportantPartForOilCalculation
    {
      get
      {
        return importantPartForOilCalculation;
      }
      set
      {
        importantPartForOilCalculation = value;
      }
    }

    /// <summary>
    /// Lower bound of the multiplier scan in CalculateBestOilConductivity; the scan runs up to 5.
    /// </summary>
    public double OilMagnificationMin
    {
      get
      {
        return minOilMag;
      }
      set
      {
        minOilMag = value;
      }
    }

    /// <summary>
    /// Half-width of the barrier window in CalculateOverall; it is also set by the six-argument
    /// StartFittingAsync.
    /// </summary>
    public double BarriersCalculationArea
    {
      get
      {
        return barriersCalculationArea;
      }
      set
      {
        barriersCalculationArea = value;
      }
    }

    public double SpacersCalculationArea
    {
      get
      {
        return spacersCalculationArea;
      }
      set
      {
        spacersCalculationArea = value;
      }
    }

    #endregion

    #region Calculation Relevant Parameters

    #region Spacers

    public double SpacersMaximum
    {
      get { return currentValues.SpacersMax; }
      // Keeps the maximum at or above the minimum, e.g. minimum 0.1 and value 0.05 store 0.1; the
      // minimum setter mirrors this.
      set { currentValues.SpacersMax = Math.Max(currentValues.SpacersMin, value); }
    }

    public double SpacersMinimum
    {
      get { return currentValues.SpacersMin; }
      set { currentValues.SpacersMin = Math.Min(currentValues.SpacersMax, value); }
    }

    public double Spacers
    {
      get { return currentValues.Spacers; }
      // Recalculates only when the value changes; the barrier and conductivity setters follow the
      // same rule.
      set
      {
        if (currentValues.Spacers != value)
        {
          currentValues.Spacers = value;
          RecalculateModelCurve();
        }
      }
    }

    #endregion

    #region Barriers

    public double BarriersMaximum
    {
      get { return currentValues.BarriersMax; }
      set { currentValues.BarriersMax = Math.Max(currentValues.BarriersMin, value); }
    }

    public double BarriersMinimum
    {
      get { return currentValues.BarriersMin; }
      set { currentValues.BarriersMin = Math.Min(currentValues.BarriersMax, value); }
    }

    public double Barriers
    {
      get { return currentValues.Barriers; }
      set
      {
        if (currentValues.Barriers != value)
        {
          currentValues.Barriers = value;
          RecalculateModelCurve();
        }
      }
    }

    #endregion

    #region Capacitance

    public double GeometricalCapacitance
    {
      get
      {
        // Falls back to the measured C0 while the stored value is zero or below.
        if (currentValues.GeometricalCapacitance <= 0 &&
            measuredCurveOriginal != null && MeasuredCurveWithTemperatureCorrection.C0 != 0)
        {
          currentValues.GeometricalCapacitance = MeasuredCurveWithTemperatureCorrection.C0;
        }

        return currentValues.GeometricalCapacitance;
      }
      set { currentValues.GeometricalCapacitance = Math.Max(0, value); }
    }

    #endregion

    #region Oil Conductivity

    public double OilConductivity
    {
      get { return currentValues.OilConductivity; }
      set
      {
        if (currentValues.OilConductivity != value)
        {
          currentValues.OilConductivity = value;
          RecalculateModelCurve();
        }
      }
    }

    #endregion

    #region Moisture

    #region user defined
    public double CalculatedMoistureMaximum
    {
      get { return currentValues.MoistureMax; }
      set { currentValues.MoistureMax = value; }
    }

    public double CalculatedMoistureMinimum
    {
      get { return currentValues.MoistureMin; }
      set { currentValues.MoistureMin = value; }
    }


    public double CalculatedMoisture
    {
      get { return currentValues.CalculatedMoisture; }
      set
      {
        //Moisture is capped at 7 % - nothing really reasonable above... + it crashes the program because FDS calc is made below 0% and above 7% moisture.
        double cappedValue = Math.Min(7, Math.Max(value, 0));

        // Caps the value to 0 to 7 and rounds it to one decimal, e.g. 7.34 becomes 7 and 3.26
        // becomes 3.3; the comparison uses the rounded value, so inputs that round to the current
        // moisture cause no recalculation.
        if (Math.Round(cappedValue, 1) != currentValues.CalculatedMoisture)
        {
          currentValues.CalculatedMoisture = Math.Round(cappedValue, 1);
          RecalculateModelCurve();
        }
      }
    }
    #endregion

    #region read back
    public double Moisture
    {
      get { return currentValues.Moisture; }
      // Unlike CalculatedMoisture, this setter neither caps nor compares and always recalculates.
      set
      {
        currentValues.Moisture = value;
        RecalculateModelCurve();
      }
    }
    #endregion

    #endregion

    #region permittivity

    public double Permittivity
    {
      get
      {
        return permittivity;
      }
      // Changing the permittivity does not recalculate; it takes effect at the next recalculation.
      set
      {
        permittivity = value;
      }
    }
    #endregion

    #region Temperature

    public double TemperatureMaximum
    {
      get { return ReferenceCurves.TemperatureMax; }
    }

    public double TemperatureMinimum
    {
      get { return ReferenceCurves.TemperatureMin; }
    }

    public double Temperature
    {
      get { return currentValues.Temperature; }
      // The interpolated curves are rebuilt before the model curve, because the model is built
      // from them.
      set
      {
        if (currentValues.Temperature != value)
        {
          currentValues.Temperature = value;
          RecalculateInterpolatedCurves();

          RecalculateModelCurve();
        }
      }
    }

    public double DeltaTemperature
    {
      get { return temperatureDelta; }
      // Updates only the corrected measured curve; the interpolated curves, the model and the
      // sections keep their old state until something else triggers a recalculation.
      set
      {
        temperatureDelta = value;
        CalculateTemperatureCorrection();
      }
    }

    #endregion
    #endregion


    #region [read-only] Results

    public FdsCurve MeasuredCurveWithTemperatureCorrection
    {
      get { return measuredCurveCorrected; }
    }

    public AssessmentData CurrentParameters
    {
      get { return currentValues; }
    }

    public double CalculatedError
    {
      get { return currentValues.CalculatedError; }
    }

    public Interval ErrorCalculationFrequencyRange
    {
      get { return errorCalculationFrequencyRange; }
      // Assigning a zero-size range makes the next recalculation fall back to the first reference
      // curve's span.
      set
      {
        errorCalculationFrequencyRange = value;
        RecalculateModelCurve();
      }
    }

    #endregion
    #region [read-only] Calculation state
    public bool FittingRunning
    {
      get { return backgroundWorker.IsBusy; }
    }
    #endregion
    #region [read-write] Curve data

    public FdsCurve MeasuredCurve
    {
      get
      {
        return measuredCurveOriginal;
      }
      // Only a different instance triggers the update. The order matters: sort by frequency, take
      // the error range from the ends, correct for temperature, resample the references to the
      // corrected frequencies, rebuild the model, then detect sections. Because sections are
      // detected last, that first recalculation already scores on the whole curve.
      set
      {
        if (measuredCurveOriginal != value)
        {
          measuredCurveOriginal = value;
          measuredCurveOriginal.SortByFrequency();


          errorCalculationFrequencyRange.SetRange(measuredCurveOriginal[0].Frequency,
                                                  measuredCurveOriginal[measuredCurveOriginal.Count - 1].Frequency);

          CalculateTemperatureCorrection();

          RecalculateInterpolatedCurves();

          RecalculateModelCurve();

          curveSections = CurveSection.GetCurveSections(MeasuredCurveWithTemperatureCorrection);

        }
      }
    }




    public FdsCurve ModelCurve
    {
      get
      {
        return modelCurveCorrected;
      }
    }

    /// <summary>
    /// Rebuilt on every read from bestValues through the overload without a frequency range, then
    /// scaled like the model curve; on DivideByZeroException the unscaled curve is returned.
    /// </summary>
    public FdsCurve BestModelCurve
    {
      get
      {
        FdsCurve modelCurveOriginal;


        modelCurveOriginal = interpolatedCurves.CalculatedCurve(bestValues.Temperature,
                                                        bestValues.CalculatedMoisture,
                                                        bestValues.Spacers, 
                                                        bestValues.Barriers,
                                                        bestValues.OilConductivity,
                                                        permittivity);

        try
        {
          double epsilonRef = MeasuredCurveWithTemperatureCorrection != null && MeasuredCurveWithTemperatureCorrection.Count > 0 ?
                     MeasuredCurveWithTemperatureCorrection[MeasuredCurveWithTemperatureCorrection.Count - 1].Epsilon1 /
                     modelCurveOriginal[modelCurveOriginal.Count - 1].Epsilon1 :
                     1;

          for (int i = 0; i < modelCurveOriginal.Count; i++)
          {
            modelCurveOriginal[i] = new FdsCurveValue(modelCurveOriginal[i].Frequency,
                                                      modelCurveOriginal[i].Epsilon * epsilonRef);
          }

          return modelCurveOriginal;
        }
        catch (DivideByZeroException)
        {
          return modelCurveOriginal;
        }

      }
    }

    public AssessmentData BestMatches
    {
      get { return bestValues; }
    }

    #endregion


    #endregion

    #region public methods

    #region asynchronous methods

    /// <summary>
    /// Throws when a fitting is already running; FittingStarted fires on the caller's thread before
    /// the worker starts.
    /// </summary>
    public void StartFittingAsync()
    {
      if (backgroundWorker.IsBusy)
      {
        throw new InvalidOperationException("Cannot start another fitting while fitting is running!");
      }

      RaiseCurveFittingStarted();
      backgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Sets which parameters are fitted; the other parameters keep their current values.
    /// </summary>
    public void StartFittingAsync(bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers)
    {
      currentValues.AutoMoisture = fitMoisture;
      currentValues.AutoConductivity = fitOilConductivity;
      currentValues.AutoBarriers = fitBarriers;
      currentValues.AutoSpacers = fitSpacers;

      StartFittingAsync();
    }

    public void StartFittingAsync(bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers,
                                  double spacersCalculationArea, double barriersCalculationArea)
    {
      // Stores the window half-widths used by CalculateOverall.
      this.spacersCalculationArea = spacersCalculationArea;
      this.barriersCalculationArea = barriersCalculationArea;

      StartFittingAsync(fitMoisture, fitOilConductivity, fitSpacers, fitBarriers);
    }

    public static void CalculateCurveFitting(Measurement measurement)
    {
      CalculateCurveFitting(measurement, true, true, true, true);
    }

    /// <summary>
    /// Runs the whole fitting on the caller's thread, without the worker or any events, and writes
    /// the resulting parameters back into the measurement. The measured curve is assigned as the
    /// same instance.
    /// </summary>
    public static void CalculateCurveFitting(Measurement measurement, bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers)
    {
      CurveFitting c = new CurveFitting();
      c.MeasuredCurve = measurement.CurveData;
      c.SetParameters(measurement.AssessmentData);
      c.currentValues.AutoBarriers = fitBarriers;
      c.currentValues.AutoConductivity = fitOilConductivity;
      c.currentValues.AutoMoisture = fitMoisture;
      c.currentValues.AutoSpacers = fitSpacers;

      c.CalculateFitting();

      // After CalculateOverall this is the best joint result with its refined conductivity.
      measurement.AssessmentData = c.GetParameters();
    }
    #endregion

    #region synchronous methods

    public static AssessmentData GetFittingResult(Measurement measurement)
    {
      return GetFittingResult(measurement, true, true, true, true);
    }

    /// <summary>
    /// Same as the static fitting above, but it works on a clone of the measured curve and returns
    /// the parameters instead of storing them.
    /// </summary>
    public static AssessmentData GetFittingResult(Measurement measurement, bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers)
    {
      CurveFitting c = new CurveFitting();
      c.MeasuredCurve = measurement.CurveData.Clone() as FdsCurve;
      c.SetParameters(measurement.AssessmentData);
      c.currentValues.AutoBarriers = fitBarriers;
      c.currentValues.AutoConductivity = fitOilConductivity;
      c.currentValues.AutoMoisture = fitMoisture;
      c.currentValues.AutoSpacers = fitSpacers;

      c.CalculateFitting();

      return c.GetParameters();
    }

    /// <summary>
    /// Starts the asynchronous fitting and pumps the message loop with Application.DoEvents while
    /// it runs, so the marshalled progress and completion handlers can execute; it returns a copy
    /// of bestValues, not of currentValues.
    /// </summary>
    public AssessmentData GetFittingResult(bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers)
    {
      StartFittingAsync(fitMoisture, fitOilConductivity, fitSpacers, fitBarriers);

      while (backgroundWorker.IsBusy)
      {
        Thread.Sleep(100);
        Application.DoEvents();
      }

      return ObjectCloner.Clone<AssessmentData>(bestValues);

    }

    /// <summary>
    /// Same as the overload above, with the spacer and barrier window half-widths set first.
    /// </summary>
    public AssessmentData GetFittingResult(bool fitMoisture, bool fitOilConductivity, bool fitSpacers, bool fitBarriers,
                                           double spacersCalculationArea, double barriersCalculationArea)
    {
      StartFittingAsync(fitMoisture, fitOilConductivity, fitSpacers, fitBarriers, spacersCalculationArea, barriersCalculationArea);

      while (backgroundWorker.IsBusy)
      {
        Thread.Sleep(100);
        Application.DoEvents();
      }

      return ObjectCloner.Clone<AssessmentData>(bestValues);

    }
    #endregion

    #region control methods

    public void AbortFitting()
    {
      // Only requests cancellation; the fitting stops at the next spacer trial check in
      // CalculateOverall.
      backgroundWorker.CancelAsync();
    }


    /// <summary>
    /// Each recalculation returns early until ResumeRecalculation, so several parameters can change
    /// without intermediate recalculations.
    /// </summary>
    public void SuspendRecalculation()
    {
      suspendRecalculation = true;
    }

    public void ResumeRecalculation()
    {
      suspendRecalculation = false;
      RecalculateModelCurve();
    }
    #endregion


    #region parameter transfer methods

    public void SetParameters(AssessmentData parameters)
    {
      // Compared before currentValues is replaced, so the check sees the old moisture and
      // temperature.
      bool recalcInterpolation =
        parameters.Moisture != currentValues.Moisture || !(parameters.Temperature == currentValues.Temperature);

      currentValues = ObjectCloner.Clone<AssessmentData>(parameters);
      // Only NaN values are replaced here; fitted parameters keep the supplied values.
      CheckForInvalidParameters(false);

      permittivity = currentValues.Permittivity;


      // Another reference database forces the interpolated curves to be rebuilt from it.
      if (parameters.ReferenceCurvesDatabase != currentDatabase)
      {
        referenceCurves = ReferenceCurves.Get(parameters.ReferenceCurvesDatabase);
        currentDatabase = parameters.ReferenceCurvesDatabase;
        recalcInterpolation = true;
      }

      if (recalcInterpolation)
      {
        RecalculateInterpolatedCurves();
      }

      RecalculateModelCurve();
    }

    public AssessmentData GetParameters()
    {
      return ObjectCloner.Clone<AssessmentData>(currentValues);
    }
    #endregion

    #region settings methods
    public void StorePermittivitySettings()
    {
      // Persists the current permittivity as the user setting.
      Settings.Default.Permittivity = permittivity;
      Settings.Default.Save();
    }

    /// <summary>
    /// With factorySettings, the saved setting is first overwritten with the default permittivity;
    /// in either case the field is reloaded from the setting.
    /// </summary>
    public void RestorePermittivitySettings(bool factorySettings)
    {
      if (factorySettings)
      {
        Settings.Default.Permittivity = DataModels.DefaultPermittivity;
        Settings.Default.Save();
      }

      permittivity = Settings.Default.Permittivity;
    }

    public bool CurrentPermittivitySettingsAreDefault()
    {
      // True when the field equals the saved setting exactly.
      return permittivity == Settings.Default.Permittivity;
    }
    #endregion

    #endregion

  }
}
