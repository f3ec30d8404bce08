/*
 * Converts a measurement's polarisation/depolarisation current data into a frequency-domain curve,
 * using either the Kaufmann converter or the Leibfried converter family. The public Convert,
 * PdcToFdsConversion and ReConvert overloads only fill in defaults and then call the six-argument
 * Convert, which checks the data, settles on settings, stores them on the measurement and
 * dispatches by algorithm. Only the Leibfried path can run asynchronously; then true means
 * "started", not "converted". StabilityInformation separately keeps a rolling window of
 * tangent-delta values per frequency to find how far down the curve has settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Calculation;

namespace SolbeLor.SpectanoEngine.Data {
	public static class PdcToFds {
		#region FDS/PDC conversion

		[DiranaTestable]
		public static bool Convert(Measurement measurement,ConversionSettings.Algorithm algorithm,ConversionSettings.LookAhead lookAhead){
			return Convert(measurement,algorithm,lookAhead,false,string.Empty);
		}

		[DiranaTestable]
		public static bool Convert(Measurement measurement,ConversionSettings.Algorithm algorithm,ConversionSettings.LookAhead lookAhead,bool async,string actionDescription){
			return Convert(measurement,
						   algorithm,
						   lookAhead,
						   ConversionSettings.ApplyFilterCorrection.auto,
						   -1,
						   SweepSettings.MaximumNumberOfPdcPoints,
						   async,
						   actionDescription,
						   ConversionSettings.DefaultAveragingFilterPasses);
		}

		[DiranaTestable]
		public static bool Convert(Measurement measurement,ConversionSettings conversionSettings,bool async,string actionDescription){
			// A positive LimitUsedCurrentValues caps how many current values are used; zero or
			// less falls back to the sweep maximum.
			return Convert(measurement,conversionSettings,async,actionDescription,-1,conversionSettings.LimitUsedCurrentValues>0?conversionSettings.LimitUsedCurrentValues:SweepSettings.MaximumNumberOfPdcPoints);
		}

		[DiranaTestable]
		public static bool Convert(Measurement measurement,
								   ConversionSettings.Algorithm algorithm,
								   ConversionSettings.LookAhead lookAhead,
								   ConversionSettings.ApplyFilterCorrection applyFilterCorrection,
								   int currentsFrom,
								   int currentsTo,
								   bool async,
								   string actionDescription,
								   byte applyAveragingFilterN) {
			ConversionSettings conversionSettings = new ConversionSettings {
				PreferredAlgorithm = algorithm,
				PreferredLookAhead = lookAhead,
				AveragingFilterPasses = applyAveragingFilterN,
				FilterCorrection = applyFilterCorrection,
			};
			return Convert(measurement,conversionSettings,async,actionDescription,currentsFrom,currentsTo);
		}

		[DiranaTestable]
		public static bool Convert(Measurement measurement,ConversionSettings settings,bool async,string actionDescription,int currentsFrom,int currentsTo) {
			// Returns false without touching the measurement when it has no PDC data or fewer
			// points than the sweep minimum.
			if((measurement.PolData==null) || (measurement.PolData.Count < SweepSettings.MinimumNumberOfPdcPoints)) return false;
			if(settings==null) {
				if(measurement.ConversionSettings!=null) {
					settings=measurement.ConversionSettings;
				} else { 
					settings=new ConversionSettings();
				}
			}
			ConversionSettings.Algorithm algorithm=settings.GetEffectiveAlgorithm(measurement);
			double[] frequencies=settings.GetFrequencyList(measurement);
			// The chosen settings are written to the measurement before conversion, so they stay
			// there even if the conversion then fails.
			measurement.ConversionSettings=settings;
			

			switch(algorithm) {
				case ConversionSettings.Algorithm.Kaufmann:
					// The Kaufmann path always runs synchronously and uses currentsTo as its upper
					// limit; async and currentsFrom are not passed.
					return KaufmannConverter.Convert(measurement,frequencies,settings.FilterCorrection,settings.ResistanceCorrection,currentsTo,settings.AveragingFilterPasses,settings.FdsFilterValue);

				case ConversionSettings.Algorithm.Leibfried:
				case ConversionSettings.Algorithm.LeibfriedAuto:
				case ConversionSettings.Algorithm.LeibfriedHammon:
					// Leibfried variants get U0 and C50 from the PDC data and use currentsFrom but
					// not currentsTo.
					LeibfriedConverter converter=new LeibfriedConverter(measurement,
																		measurement.PolData.U0,
																		measurement.PolData.C50,
																		frequencies,
																		true,
																		!string.IsNullOrEmpty(actionDescription));
					if(!string.IsNullOrEmpty(actionDescription)) {
						converter.ActionDescription=actionDescription;
					}
					// In async mode the return value only says that the transformation was
					// started.
					if(async) {
						converter.StartTransformationAsync(currentsFrom,1);
						return true;
					} else {
						return converter.Transform(currentsFrom,1);
					}
			}

			return false;
		}


		[DiranaTestable]
		public static bool PdcToFdsConversion(this Measurement measurement) {
			return PdcToFdsConversion(measurement,false);
		}

		public static bool PdcToFdsConversion(this Measurement measurement,bool async) {
			ConversionSettings settings=measurement.ConversionSettings==null?new ConversionSettings():measurement.ConversionSettings;
			return Convert(measurement,settings,async,string.Empty);
		}

		public static bool PdcToFdsConversion(this Measurement measurement,ConversionSettings conversionSettings,bool async) {
			return Convert(measurement,conversionSettings,async,String.Empty);
		}

		public static bool ReConvert(this Measurement measurement) {
			return ReConvert(measurement,false);
		}

		public static bool ReConvert(this Measurement measurement,bool async) {
			if(measurement.ConversionSettings==null) {
				return ReConvert(measurement,ConversionSettings.DefaultLookAhead,(int)ConversionSettings.DefaultFdsFilterValue,async);
			} else {
				return ReConvert(measurement,measurement.ConversionSettings.PreferredLookAhead,(int)measurement.ConversionSettings.FdsFilterValue,async);
			}
		}

		public static bool ReConvert(this Measurement measurement,ConversionSettings.LookAhead lookAhead) {
			if(measurement.ConversionSettings==null) {
				return ReConvert(measurement,lookAhead,(int)ConversionSettings.DefaultFdsFilterValue,false);
			} else {
				return ReConvert(measurement,lookAhead,(int)measurement.ConversionSettings.FdsFilterValue,false);
			}
		}

		public static bool ReConvert(this Measurement measurement,int fdsFilterValue,bool async) {
			if(measurement.ConversionSettings==null) {
				return ReConvert(measurement,ConversionSettings.DefaultLookAhead,fdsFilterValue,async);
			} else {
				return ReConvert(measurement,measurement.ConversionSettings.PreferredLookAhead,fdsFilterValue,async);
			}
		}

		public static bool ReConvert(this Measurement measurement,ConversionSettings.LookAhead lookAhead,int fdsFilterValue,bool async) {
			ConversionSettings conversionSettings;
			if(measurement.ConversionSettings==null) {
				conversionSettings = new ConversionSettings();
			} else {
				// The stored settings are cloned so the object already held by the measurement is
				// not changed by the overrides below; Convert then replaces it with this copy.
				conversionSettings=Common.Data.ObjectCloner.Clone<ConversionSettings>(measurement.ConversionSettings);
			}
			conversionSettings.PreferredLookAhead=lookAhead;
			conversionSettings.FreezeCalculatedPart=false;
			// The filter value is cast to byte, so only 0 to 255 is carried over.
			conversionSettings.FdsFilterValue=(byte)fdsFilterValue;
			return PdcToFdsConversion(measurement,conversionSettings,async);
		}

		[DiranaTestable]
		public static bool ConvertPartial(Measurement measurement,double[] frequencyList,ConversionSettings.ApplyFilterCorrection applyFilterCorrection,int currentsMaxIndex,byte averagingFilterN,byte smoothingFilterValues) {
			for(int i=0;i<frequencyList.Length;i++) {
				double frequency=frequencyList[i];
				// The current index sent to the converter is the sample whose time is nearest to
				// one period; e.g. 0.01 Hz looks for the time nearest 100 s.
				int currentsFrom=Array.IndexOf(measurement.PolData.Times,measurement.PolData.GetNearestTime(1/frequency));
				// Stops at the first frequency that fails, so frequencies before it remain
				// converted.
				if(!KaufmannConverter.Convert(measurement,new [] { frequency },applyFilterCorrection,ConversionSettings.DefaultResistanceCorrection,currentsFrom,averagingFilterN,smoothingFilterValues)) {
					return false;
				}
			}
			return true;
		}

		public static LeibfriedConverter ConvertAsync(Measurement measurement,double u0,double c50,double minFrequency,double maxFrequency,int pointsPerDecade,double samplingRate,string actionDescription) {
			double[] frequencies=SweepSettings.CreateFrequencyArray(minFrequency,maxFrequency,pointsPerDecade,false);
			LeibfriedConverter converter=new LeibfriedConverter(measurement,u0,c50,frequencies,true,true) { ActionDescription=actionDescription };
			// The converter is returned so that the caller can follow or await the transformation
			// it has started.
			converter.StartTransformationAsync(0,samplingRate);
			return converter;
		}

		#endregion
	}

	/// <summary>
	/// Tracks per-frequency tangent-delta history across repeated curves to find the lowest
	/// frequency down to which the values have settled.
	/// </summary>
	class StabilityInformation {
		private readonly double maxDeviation=0.05d;
		private readonly int numberOfValues=10;
		private Dictionary<double,List<double>> values=new Dictionary<double,List<double>>();
		private List<double> frequenciesDescending=new List<double>();
		private readonly double startFrequency;

		public StabilityInformation(double maxDeviation,double startFrequency) {
			// The constructor argument replaces the 0.05 default; the window size stays at 10.
			this.maxDeviation=maxDeviation;
			this.startFrequency=startFrequency;
		}

		public void AddNewValues(FdsCurve curve) {
			foreach(FdsCurveValue cv in curve) {
				// Only frequencies at or below the start frequency are tracked; each keeps its
				// latest 10 values, and the oldest value is dropped first.
				if(cv.Frequency<=startFrequency) {
					if(!values.ContainsKey(cv.Frequency)) values.Add(cv.Frequency,new List<double>());
					List<double> list=values[cv.Frequency];
					list.Add(cv.TangentDelta);
					if(list.Count>numberOfValues) {
						list.RemoveAt(0);
					}
				}
			}
			frequenciesDescending=new List<double>(values.Keys);
			frequenciesDescending.Sort(new Common.Data.ObjectComparer<double>(Common.Data.ObjectComparer.SortDirection.Descending));
		}

		/// <summary>
		/// Walks from the highest frequency downward. Frequencies with fewer than 10 values are
		/// skipped, and the first one that is over the deviation limit ends the walk. Returns the
		/// lowest frequency passed, or NaN if none.
		/// </summary>
		public double GetMinStableFrequency() {
			double f=double.NaN;
			foreach(double frequency in frequenciesDescending) {
				double[] valuesAtFrequency=values[frequency].ToArray();
				if(valuesAtFrequency.Length>=numberOfValues) {
					if(GetDeviation(valuesAtFrequency)<=maxDeviation) {
						f=frequency;
					} else {
						break;
					}
				}
			}
			return f;
		}

		/// <summary>
		/// Largest deviation relative to the mean; e.g. a mean of 0.01 with one value at 0.0106
		/// gives 0.06, which fails the 0.05 default.
		/// </summary>
		private double GetDeviation(double[] valuesAtFrequency) {
			double maxDev=0;
			double avg=Averaging.Average(valuesAtFrequency);
			foreach(double d in valuesAtFrequency) {
				maxDev=Math.Max(Math.Abs(d-avg)/avg,maxDev);
			}
			return maxDev;
		}
	}
}
