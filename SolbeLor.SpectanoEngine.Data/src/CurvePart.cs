/*
 * Splits a tangent-delta-over-frequency curve into labelled frequency bands (MoistureUpper, Oil,
 * Geometry, MoistureLower). Each public GetParts overload builds a working copy resampled at 5
 * points per decade, filtered to stable points when asked, and hands it to GetPartsInternal
 * together with the original curve. GetPartsInternal classifies the slope between neighbouring
 * resampled points, then copies the matching original points into each part. Each part keeps a
 * cloned curve section plus a frequency-to-tangent-delta map, and the turning-point and index
 * helpers work on that map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;

namespace SolbeLor.SpectanoEngine.Data {

	[Serializable]
	[DataContract]
	public class CurvePart {
		/// <summary>
		/// Pairs a part type with a frequency interval and a slope interval, each parsed from
		/// interval text.
		/// </summary>
		private class DecisionRule {
			public PartType type;
			public Interval frequencyRange;
			public Interval slopeRange;

			public DecisionRule(string partType,string frequencyInterval,string slopeInterval) {
				type=(PartType)Enum.Parse(typeof(PartType),partType);
				frequencyRange=new Interval(frequencyInterval);
				slopeRange=new Interval(slopeInterval);
			}

			/// <summary>
			/// Both end frequencies must lie inside the frequency interval, not just one of them.
			/// </summary>
			public bool MatchesRule(double f1,double f2,double slope) {
				return (frequencyRange.Includes(f1) && frequencyRange.Includes(f2) && slopeRange.Includes(slope));
			}
		}

		private enum ChangeType {
			ascending,
			descending,
			constant
		}

		public enum PartType { 
			Unknown,
			MoistureUpper,
			Oil,
			Geometry,
			MoistureLower,
			NotRelevant
		}

		/// <summary>
		/// Slope threshold in dB per decade: a change with magnitude up to 0.1 counts as constant.
		/// </summary>
		private static double epsilonDB;

		private static List<DecisionRule> rules;

		private static readonly Color[] typeColors;

		[DataMember(Name="Type",Order=1)]
		private PartType partType;

		[DataMember(Name="Points",Order=2)]
		private Dictionary<double,double> points;

		[DataMember(Name="Curve",Order=3)]
		private FdsCurve curveSection;


		/// <summary>
		/// The rules are read from the CurveParts XML, one per Part element, using its what,
		/// frequency and slope attributes; a what value that is not a PartType name makes
		/// Enum.Parse throw.
		/// </summary>
		static CurvePart() {
			epsilonDB=0.1;
			rules=new List<DecisionRule>();
			typeColors=new[] { Color.LightGray,Color.CornflowerBlue,Color.Sienna,Color.YellowGreen,Color.Crimson };
			XDocument doc=XDocument.Parse(CurvesDatabase.CurveParts);
			foreach(XElement e in doc.Element("CurveParts").Elements("Part")) {
				rules.Add(new DecisionRule(e.Attribute("what").Value,e.Attribute("frequency").Value,e.Attribute("slope").Value));
			}
		}

		public static CurvePart[] GetParts(Measurement measurement) {
			return GetParts(measurement,false);
		}

		public static CurvePart[] GetParts(Measurement measurement,bool onlyStablePart) {
			// For slow-step measurements the measurement interpolates its own curve, and unstable
			// points are removed after resampling rather than before.
			if(measurement.MeasuredWithSlowStep) {
				FdsCurve fd=measurement.GetInterpolatedFdsCurve(
					SweepSettings.CreateFrequencyArray(measurement.CurveData.Min(cv => cv.Frequency),measurement.CurveData.Max(cv => cv.Frequency),5,true));
				if(onlyStablePart) fd.RemoveAll(cv => !cv.IsStable);
				return GetPartsInternal(fd,measurement.CurveData);
			} else {
				return GetParts(measurement.CurveData,onlyStablePart);
			}
		}

		public static CurvePart[] GetParts(FdsCurve curve) {
			return GetParts(curve,false);
		}

		public static CurvePart[] GetParts(FdsCurve curve,bool onlyStablePart) {
			// The input is cloned so that removing points and sorting never change the caller's
			// curve.
			FdsCurve fd=Common.Data.ObjectCloner.Clone<FdsCurve>(curve);
			if(onlyStablePart) fd.RemoveAll(cv => !cv.IsStable);
			if(fd.Any()) {
			    fd.SortByFrequency();
			    fd = fd.FrequencyInterpolation(SweepSettings.CreateFrequencyArray(fd.First().Frequency, fd.Last().Frequency, 5, true));
			    return GetPartsInternal(fd, curve);
			}
            // An empty curve, or one with no stable points left, gives no parts.
            return new CurvePart[0];
        }

		/// <summary>
		/// Returns null when the curve has no part of the requested type.
		/// </summary>
		public static CurvePart GetPart(FdsCurve curve,PartType type) {
			return GetParts(curve).Where(p=>p.partType==type).FirstOrDefault();
		}

		/// <summary>
		/// Walks down in frequency (the resampled copy starts at the highest) through MoistureUpper,
		/// Oil, Geometry, MoistureLower, never going back, so each type appears at most once. Part
		/// bounds come from the resampled copy and
		/// points from the original curve.
		/// </summary>
		private static CurvePart[] GetPartsInternal(FdsCurve workingCopy,FdsCurve originalCurve) {
			// Holds at most one frequency interval per part type while the loop walks the
			// resampled points.
			Dictionary<PartType,Interval> parts=new Dictionary<PartType,Interval>();

			PartType last=PartType.MoistureUpper;
			double prevLogChange=double.NaN;
			int counter=0;
			for(int i=1;i<workingCopy.Count;i++) {
				// Negated dB-per-decade slope, e.g. from 10 Hz at 0.001 to 1 Hz at 0.01: the ratio
				// gives -20 dB over a span of 1, negated to 20, which is ascending.
				double absLogChange=-GetChangeInDb(workingCopy[i-1],workingCopy[i]);
				ChangeType type=GetChangeType(absLogChange);

				// MoistureUpper keeps growing until a step is both ascending and at least 10; e.g.
				// a slope of 8 stays here, and a slope of 12 starts Oil.
				if(last==PartType.MoistureUpper && (!(type==ChangeType.ascending)||absLogChange<10)) {
					if(!parts.ContainsKey(PartType.MoistureUpper)) {
						parts.Add(PartType.MoistureUpper,new Interval(workingCopy[i-1].Frequency,workingCopy[i].Frequency));
						counter=2;
					} else {
						parts[PartType.MoistureUpper].ExpandRange(workingCopy[i].Frequency,true);
						counter++;
					}
				} else if(last==PartType.MoistureUpper) {
					last=PartType.Oil;
					// If the very first step already leaves MoistureUpper, Oil also takes the
					// first point; otherwise it starts as a single frequency.
					if(i==1) {
						parts.Add(PartType.Oil,new Interval(workingCopy[i-1].Frequency,workingCopy[i].Frequency));
					} else {
						parts.Add(PartType.Oil,workingCopy[i].Frequency);
					}
				} else if(last==PartType.Oil && (absLogChange.IsBetween(25,10)&&(absLogChange/prevLogChange)>0.9)) {
					parts[PartType.Oil].ExpandRange(workingCopy[i].Frequency,true);
				} else if(last==PartType.Oil) {
					last=PartType.Geometry;
					parts.Add(PartType.Geometry,workingCopy[i].Frequency);
				} else if(last==PartType.Geometry && (type==ChangeType.constant || (type==ChangeType.ascending && absLogChange<prevLogChange) || (type==ChangeType.descending && absLogChange<prevLogChange))) {
					parts[PartType.Geometry].ExpandRange(workingCopy[i].Frequency,true);
				} else if(last==PartType.Geometry) {
					last=PartType.MoistureLower;
					parts.Add(PartType.MoistureLower,workingCopy[i].Frequency);
				} else if(last==PartType.MoistureLower) {
					parts[PartType.MoistureLower].ExpandRange(workingCopy[i].Frequency,true);
				}

				// The Oil and Geometry tests compare against this value, so it must be updated on
				// every iteration, including ones that switch parts.
				prevLogChange=absLogChange;
			}

			List<CurvePart> returnParts=new List<CurvePart>();

			// Holds the lowest original frequency of the previous part, so the next part also
			// takes that point and neighbouring sections share a boundary point.
			double lastFrequenyFromPreviousPart=double.NaN;
			double[] originalCurveFrequencies=originalCurve.GetFrequencyList().ToArray();
			foreach(KeyValuePair<PartType,Interval> part in parts) {
				CurvePart newPart=new CurvePart() { partType=part.Key };
				newPart.curveSection=new FdsCurve();
				// Counts resampled points inside the interval, which can differ from the number of
				// original points copied below.
				newPart.VirtualPointsCount=workingCopy.Count(cv => cv.Frequency>=part.Value.LowerBoundary && cv.Frequency<=part.Value.UpperBoundary);

				// Interval bounds come from the resampled grid, so they are moved to the nearest
				// measured frequencies before filtering.
				double fromFrequency=originalCurve.GetNearestPoint(part.Value.LowerBoundary).Frequency;
				double toFrequency=originalCurve.GetNearestPoint(part.Value.UpperBoundary).Frequency;

				newPart.curveSection.AddRange(originalCurve.
					Where(cv => (cv.Frequency>=fromFrequency && cv.Frequency<=toFrequency) || cv.Frequency==lastFrequenyFromPreviousPart).
					Select(cv => cv.Clone() as FdsCurveValue));
				// A part that matches no original point is dropped and does not update the shared
				// boundary frequency.
				if(newPart.curveSection.Count>0) {
					newPart.points=newPart.curveSection.Select(cv => new KeyValuePair<double,double>(cv.Frequency,cv.TangentDelta)).ToDictionary();
					lastFrequenyFromPreviousPart=newPart.points.Keys.Min();
					returnParts.Add(newPart);
				}
			}

			return returnParts.ToArray();
		}

		private static ChangeType GetChangeType(FdsCurveValue cv1,FdsCurveValue cv2) {
			double change=GetChangeInDb(cv1,cv2);
			return GetChangeType(change);
		}

		private static ChangeType GetChangeType(double change) {
			if(change>epsilonDB) return ChangeType.ascending;
			if(change<-epsilonDB) return ChangeType.descending;
			return ChangeType.constant;
		}

		public static double GetChangeInDb(FdsCurveValue cv1,FdsCurveValue cv2) {
			return GetChangeInDb(cv1.Frequency,cv1.TangentDelta,cv2.Frequency,cv2.TangentDelta);
		}

		public static double GetChangeInDb(double x1,double y1,double x2,double y2) {
			// Slope in dB per decade: 20·log10(y1/y2) divided by the log10 frequency span; e.g.
			// x1=100, x2=10, y1=0.01, y2=0.001 gives 20. Equal frequencies make the span zero.
			double s=1/(Math.Log10(x1)-Math.Log10(x2));
			double y=y1/y2;
			return 20*Math.Log10(y)*s;
		}

		public static string GetDescription(PartType partType) {
			return LocalizedTexts.ResourceManager.GetString("CurvePartType_"+partType.ToString());
		}

		public PartType Type {
			get {
				return partType;
			}
		}

		public string Description {
			get {
				return GetDescription(partType);
			}
		}

		public FdsCurve Curve {
			get { 
				return curveSection;
			}
		}

		public Dictionary<double,double> Points {
			get {
				return points;
			}
		}

		public double FrequencyStart {
			get {
				return points.Min(p => p.Key);
			}
		}

		public double FrequencyEnd {
			get {
				return points.Max(p => p.Key);
			}
		}

		public int VirtualPointsCount { 
			get;
			private set;
		}

		/// <summary>
		/// A turning point is the point before the one where the sign of the step between
		/// neighbouring values changes, in the map's enumeration order; e.g. values 1, 2, 1 give
		/// the middle point. A change to or from a flat step also counts.
		/// </summary>
		public Dictionary<double,double> GetTurningPoints() {
			if(points.Count<3) return new Dictionary<double,double>();
			Dictionary<double,double> turningPoints=new Dictionary<double,double>();

			List<KeyValuePair<double,double>> l=points.ToList();

			int prevSign=Math.Sign(l[1].Value-l[0].Value);

			for(int i=2;i<l.Count;i++) {
				int sign=Math.Sign(l[i].Value-l[i-1].Value);
				if(sign!=prevSign) {
					turningPoints.Add(l[i-1].Key,l[i-1].Value);
					prevSign=sign;
				}
			}

			return turningPoints;
		}

		public int GetTurningPointsCount() {
			return GetTurningPoints().Count;
		}

		/// <summary>
		/// Returns the position of the frequency in the map's key order, or -1 when that exact
		/// frequency is not a key.
		/// </summary>
		public int IndexOf(double frequency) {
			if(points.ContainsKey(frequency)) {
				return points.Keys.ToList().IndexOf(frequency);
			}
			return -1;
		}

		public int IndexOf(KeyValuePair<double,double> point) {
			return IndexOf(point.Key);
		}

		public override string ToString() {
			return partType.ToString()+" ("+ValueWithUnit.Format(FrequencyStart,"Hz",1)+" - "+ValueWithUnit.Format(FrequencyEnd,"Hz",1)+")";
		}

	}
}
