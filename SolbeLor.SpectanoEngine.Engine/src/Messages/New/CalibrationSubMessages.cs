/*
 * Defines packed, sequentially laid out value types that hold calibration data in a fixed binary
 * form and convert it to and from the engine's calibration data objects. OutputCalibrationStruct
 * carries a gain, an offset and ten inline correction factor slots, while FdsCalibrationStruct
 * carries four range calibration blocks. The constructors copy data objects into the struct
 * fields, and each GetData goes the other way, building a fresh data object from the current field
 * values. Named fields are used instead of an array, so every slot sits inline and the size of the
 * struct does not depend on how many factors a caller supplies.
 */
using System;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine.Messages.New
{

	#region Calibration sub messages
	/// <summary>
	/// Struct describing the output calibration of the device
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.StructLayout(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct OutputCalibrationStruct : ICalibrationMessageDataStruct
	{
		/// <summary>
		/// Under sequential layout the field order is the byte order, so Gain and Offset come first
		/// and reordering or inserting fields changes the binary format.
		/// </summary>
		public float Gain;
		public float Offset;
		/// <summary>
		/// There are exactly ten slots, and a slot that is never filled keeps the default of zero
		/// frequency and zero factor.
		/// </summary>
		public CorrectionFactorStruct CorrectionFactor0;
		public CorrectionFactorStruct CorrectionFactor1;
		public CorrectionFactorStruct CorrectionFactor2;
		public CorrectionFactorStruct CorrectionFactor3;
		public CorrectionFactorStruct CorrectionFactor4;
		public CorrectionFactorStruct CorrectionFactor5;
		public CorrectionFactorStruct CorrectionFactor6;
		public CorrectionFactorStruct CorrectionFactor7;
		public CorrectionFactorStruct CorrectionFactor8;
		public CorrectionFactorStruct CorrectionFactor9;

		/// <summary>
		/// Sets gain and offset and leaves all ten correction slots at their zero defaults.
		/// </summary>
		public OutputCalibrationStruct(float gain, float offset)
		{
			this.Gain = gain;
			this.Offset = offset;
			this.CorrectionFactor0 = new CorrectionFactorStruct();
			this.CorrectionFactor1 = new CorrectionFactorStruct();
			this.CorrectionFactor2 = new CorrectionFactorStruct();
			this.CorrectionFactor3 = new CorrectionFactorStruct();
			this.CorrectionFactor4 = new CorrectionFactorStruct();
			this.CorrectionFactor5 = new CorrectionFactorStruct();
			this.CorrectionFactor6 = new CorrectionFactorStruct();
			this.CorrectionFactor7 = new CorrectionFactorStruct();
			this.CorrectionFactor8 = new CorrectionFactorStruct();
			this.CorrectionFactor9 = new CorrectionFactorStruct();
		}

		/// <summary>
		/// The ctor for old data 
		/// </summary>
		public OutputCalibrationStruct(float gain, float offset,	params CorrectionFactor[] correctionFactors)
		{
			this.Gain = gain;
			this.Offset = offset;
			// Slot i is filled from correctionFactors[i] only when the array has more than i
			// entries. For example, three factors fill slots 0 to 2 and leave 3 to 9 zeroed, and
			// any entries past index 9 are ignored. Calling with no factors gives an empty array
			// and all slots zeroed, but an explicit null array throws on Length.
			if (correctionFactors.Length > 0)
				this.CorrectionFactor0 = new CorrectionFactorStruct(correctionFactors[0]);
			else
				this.CorrectionFactor0 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 1)
				this.CorrectionFactor1 = new CorrectionFactorStruct(correctionFactors[1]);
			else
				this.CorrectionFactor1 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 2)
				this.CorrectionFactor2 = new CorrectionFactorStruct(correctionFactors[2]);
			else
				this.CorrectionFactor2 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 3)
				this.CorrectionFactor3 = new CorrectionFactorStruct(correctionFactors[3]);
			else
				this.CorrectionFactor3 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 4)
				this.CorrectionFactor4 = new CorrectionFactorStruct(correctionFactors[4]);
			else
				this.CorrectionFactor4 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 5)
				this.CorrectionFactor5 = new CorrectionFactorStruct(correctionFactors[5]);
			else
				this.CorrectionFactor5 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 6)
				this.CorrectionFactor6 = new CorrectionFactorStruct(correctionFactors[6]);
			else
				this.CorrectionFactor6 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 7)
				this.CorrectionFactor7 = new CorrectionFactorStruct(correctionFactors[7]);
			else
				this.CorrectionFactor7 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 8)
				this.CorrectionFactor8 = new CorrectionFactorStruct(correctionFactors[8]);
			else
				this.CorrectionFactor8 = new CorrectionFactorStruct();
			if (correctionFactors.Length > 9)
				this.CorrectionFactor9 = new CorrectionFactorStruct(correctionFactors[9]);
			else
				this.CorrectionFactor9 = new CorrectionFactorStruct();
		}

		/// <summary>
		/// Creates a new CorrectionFactor for every one of the ten slots, including zeroed ones,
		/// mapping the struct's CorrectionFactor field to Factor and keeping Frequency as is.
		/// </summary>
		public ICalibrationData GetData()
		{
			return new OutputCalibrationData(this.Gain, this.Offset)
			{
				CorrectionFactor0 = new CorrectionFactor { Factor = this.CorrectionFactor0.CorrectionFactor, Frequency = this.CorrectionFactor0.Frequency },
				CorrectionFactor1 = new CorrectionFactor { Factor = this.CorrectionFactor1.CorrectionFactor, Frequency = this.CorrectionFactor1.Frequency },
				CorrectionFactor2 = new CorrectionFactor { Factor = this.CorrectionFactor2.CorrectionFactor, Frequency = this.CorrectionFactor2.Frequency },
				CorrectionFactor3 = new CorrectionFactor { Factor = this.CorrectionFactor3.CorrectionFactor, Frequency = this.CorrectionFactor3.Frequency },
				CorrectionFactor4 = new CorrectionFactor { Factor = this.CorrectionFactor4.CorrectionFactor, Frequency = this.CorrectionFactor4.Frequency },
				CorrectionFactor5 = new CorrectionFactor { Factor = this.CorrectionFactor5.CorrectionFactor, Frequency = this.CorrectionFactor5.Frequency },
				CorrectionFactor6 = new CorrectionFactor { Factor = this.CorrectionFactor6.CorrectionFactor, Frequency = this.CorrectionFactor6.Frequency },
				CorrectionFactor7 = new CorrectionFactor { Factor = this.CorrectionFactor7.CorrectionFactor, Frequency = this.CorrectionFactor7.Frequency },
				CorrectionFactor8 = new CorrectionFactor { Factor = this.CorrectionFactor8.CorrectionFactor, Frequency = this.CorrectionFactor8.Frequency },
				CorrectionFactor9 = new CorrectionFactor { Factor = this.CorrectionFactor9.CorrectionFactor, Frequency = this.CorrectionFactor9.Frequency }

			};
		}
	}

	/// <summary>
	/// A Correction factor in the output calibration
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.StructLayout(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct CorrectionFactorStruct
	{
		/// <summary>
		/// Frequency comes before the factor, so each slot is two floats in that order.
		/// </summary>
		public float Frequency;
		public float CorrectionFactor;

		/// <summary>
		/// Copies Frequency straight across and takes the factor value from the Factor member.
		/// </summary>
		public CorrectionFactorStruct(CorrectionFactor correctionFactor)
		{
			this.Frequency = correctionFactor.Frequency;
			this.CorrectionFactor = correctionFactor.Factor;
		}
	}

	/// <summary>
	/// Struct describing the FDS calibration of the device
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.StructLayout(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct FdsCalibrationStruct : ICalibrationMessageDataStruct
	{
		/// <summary>
		/// The four blocks follow one another in declaration order, block0 first, and the field
		/// order fixes their position in the binary layout.
		/// </summary>
		private FdsRangeCalibrationStruct block0;
		private FdsRangeCalibrationStruct block1;
		private FdsRangeCalibrationStruct block2;
		private FdsRangeCalibrationStruct block3;


		/// <summary>
		/// Each block is built from the data member of the matching current range, so block0 maps
		/// to the 50mA-7mA range and block3 to the 400nA-57nA range.
		/// </summary>
		public FdsCalibrationStruct(FdsCalibrationData data)
		{
			this.block0 = new FdsRangeCalibrationStruct(data.RangeCalibrationBlock0_50mA_7mA);
			this.block1 = new FdsRangeCalibrationStruct(data.RangeCalibrationBlock1_1mA_140uA);
			this.block2 = new FdsRangeCalibrationStruct(data.RangeCalibrationBlock2_20uA_28uA);
			this.block3 = new FdsRangeCalibrationStruct(data.RangeCalibrationBlock3_400nA_57nA);
		}

		/// <summary>
		/// Converts each block through its own GetData and places the results in a new
		/// FdsCalibrationData under the same range names used by the constructor.
		/// </summary>
		public ICalibrationData GetData()
		{
			return new FdsCalibrationData
			{
				RangeCalibrationBlock0_50mA_7mA = this.block0.GetData(),
				RangeCalibrationBlock1_1mA_140uA = this.block1.GetData(),
				RangeCalibrationBlock2_20uA_28uA = this.block2.GetData(),
				RangeCalibrationBlock3_400nA_57nA = this.block3.GetData()
			};
		}


		/// <summary>
		/// These properties read and replace the stored blocks with no checks, so any block value
		/// can be assigned.
		/// </summary>
		public FdsRangeCalibrationStruct RangeCalibrationBlock0_50mA_7mA
		{
			get { return this.block0; }
			set { this.block0 = value; }
		}


		public FdsRangeCalibrationStruct RangeCalibrationBlock1_1mA_140uA
		{
			get { return this.block1; }
			set { this.block1 = value; }
		}

		public FdsRangeCalibrationStruct RangeCalibrationBlock2_20uA_28uA
		{
			get { return this.block2; }
			set { this.block2 = value; }
		}

		public FdsRangeCalibrationStruct RangeCalibrationBlock3_400nA_57nA
		{
			get { return this.block3; }
			set { this.block3 = value; }
		}

	}
	#endregion
}
