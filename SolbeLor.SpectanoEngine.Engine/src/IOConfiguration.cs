using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine
{
	/// <summary>
	/// Represents the configurable properties of the inputs and the output.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Serializable]
	public class IOConfiguration : INotifyPropertyChanged
	{
		/// <summary>
		/// Configures the ranging for additional FDS inputs, as defined in TBU IoctlArguments descriptions.
		/// </summary>
		public enum RangingFDS
		{
			/// <summary>
			/// Default FDS ranging, corresponds to with Range50mA input ranging
			/// </summary>
			Range50mA = (0x00), //Default FDS ranging
			/// <summary>
			/// Range7mA.
			/// </summary>
			Range7mA = (0x01),
			/// <summary>
			/// Range1mA.
			/// </summary>
			Range1mA = (0x02),
			/// <summary>
			/// Range140uA.
			/// </summary>
			Range140uA = (0x03),
			/// <summary>
			/// Range20uA.
			/// </summary>
			Range20uA = (0x04),
			/// <summary>
			/// Range2_8uA.
			/// </summary>
			Range2_8uA = (0x05),
			/// <summary>
			/// Range416nA.
			/// </summary>
			Range416nA = (0x06),
			/// <summary>
			/// Range59nA.
			/// </summary>
			Range59nA = (0x07),
			/// <summary>
			/// Range8nA.
			/// </summary>
			Range8nA = (0x08),
			/// <summary>
			/// Range1_2nA.
			/// </summary>
			Range1_2nA = (0x09),
			/// <summary>
			/// Range1mA_LPF.
			/// </summary>
			Range1mA_LPF = (0x0A),
			/// <summary>
			/// Range140uA_LPF.
			/// </summary>
			Range140uA_LPF = (0x0B),
			/// <summary>
			/// Range20uA_LPF.
			/// </summary>
			Range20uA_LPF = (0x0C),
			/// <summary>
			/// Range2_8uA_LPF.
			/// </summary>
			Range2_8uA_LPF = (0x0D),
			/// <summary>
			/// Range400nA_LPF.
			/// </summary>
			Range400nA_LPF = (0x0E),
			/// <summary>
			/// Range57nA_LPF.
			/// </summary>
			Range57nA_LPF = (0x0F)
		}

		/// <summary>
		/// Subscribers are left out of serialization, so objects listening to this configuration
		/// are not serialized along with it.
		/// </summary>
		[field: NonSerialized]
		/// <summary>
		/// Occurs when a property of this object gets set.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Configuration of an input.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[Serializable]
		public class InputConfiguration : INotifyPropertyChanged
		{
			bool activate;
			/// <summary>
			/// True if channel enabled.
			/// </summary>
			[Description("True if channel enabled.")]
			public bool Activate
			{
				get { return activate; }
				set
				{
					// The event is raised only on a real change, so setting the current value
					// again does not notify the interface.
					if (activate != value)
					{
						activate = value;
						this.NotifyPropertyChanged("Activate");
					}
				}
			}

			bool autoFDSRanging;
			/// <summary>
			/// True if automatic FDS ranging.
			/// </summary>
			[Description("True if automatic FDS ranging.")]
			public bool AutoFDSRanging
			{
				get { return autoFDSRanging; }
				set
				{
					if (autoFDSRanging != value)
					{
						autoFDSRanging = value;
						this.NotifyPropertyChanged("AutoFDSRanging");
					}
				}
			}

			RangingFDS rangingFDS;
			/// <summary>
			/// FDS Ranging.
			/// </summary>
			[Description("FDS Ranging.")]
			public RangingFDS RangingFDS
			{
				get { return rangingFDS; }
				set
				{
					if (rangingFDS != value)
					{
						rangingFDS = value;
						this.NotifyPropertyChanged("RangingFDS");
					}
				}
			}

			public override string ToString()
			{
				// input_PropertyChanged uses this text as the prefix of forwarded names, so a
				// change reads "InputConfiguration.Activate" for either input.
				return this.GetType().Name;
			}

			/// <summary>
			/// Occurs when a property of this object gets set.
			/// </summary>
			public event PropertyChangedEventHandler PropertyChanged;

			/// <summary>
			/// The handler is read once and checked for null, so raising the event with no
			/// subscribers does not throw.
			/// </summary>
			private void NotifyPropertyChanged(string name)
			{
				if (this.PropertyChanged != null)
					this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Initializes a new instance of the I/O configuration, with default values.
		/// </summary>
		public IOConfiguration()
		{
			outHighV=false;
			outSourceImp=false;
			// Both inputs are subscribed here so that their property changes bubble up through
			// this object's PropertyChanged.
			input1=new InputConfiguration();
			input1.PropertyChanged+=new PropertyChangedEventHandler(input_PropertyChanged);
			input2=new InputConfiguration();
			input2.PropertyChanged+=new PropertyChangedEventHandler(input_PropertyChanged);
		}

		private void input_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			// Only InputConfiguration instances are subscribed to this handler, so the cast yields
			// a non-null sender.
			this.NotifyPropertyChanged((sender as InputConfiguration).ToString() + "." + e.PropertyName);
		}

		bool outHighV;
		/// <summary>
		/// True if high voltage enabled.
		/// </summary>
		[Description("True if high voltage enabled.")]
		public bool OutputHighVoltage
		{
			get { return outHighV; }
			set
			{
				// The event fires only when the value actually differs from the stored one.
				if (value != outHighV)
				{
					outHighV = value;
					this.NotifyPropertyChanged("OutputHighVoltage");
				}
			}
		}

		bool outSourceImp;
		/// <summary>
		/// True if an additional source impedance of 2.2kOhm is enabled.
		/// </summary>
		[Description("True if an additional source impedance of 2.2kOhm is enabled.")]
		public bool OutputSourceImpedance
		{
			get { return outSourceImp; }
			set { if (value != outSourceImp) { outSourceImp = value; this.NotifyPropertyChanged("OutputSourceImpedance"); } }
		}

		InputConfiguration input1;
		/// <summary>
		/// Input configuration of channel 1.
		/// </summary>
		[Description("Input configuration of channel 1.")]
		public InputConfiguration Input1
		{
			get { return input1; }
			// The value must not be null: it is stored before subscribing, so null throws
			// NullReferenceException with the field already replaced. Input1 is raised even if the
			// same instance is assigned.
			set { input1 = value; this.input1.PropertyChanged+=new PropertyChangedEventHandler(input_PropertyChanged); this.NotifyPropertyChanged("Input1"); }
		}

		InputConfiguration input2;
		/// <summary>
		/// Input configuration of channel 2.
		/// </summary>
		[Description("Input configuration of channel 2.")]
		public InputConfiguration Input2
		{
			get { return input2; }
			// The same rule applies here: a null value throws after input2 has already been
			// replaced.
			set { input2 = value; this.input2.PropertyChanged+=new PropertyChangedEventHandler(input_PropertyChanged); this.NotifyPropertyChanged("Input2"); }
		}

		public override string ToString()
		{
			return this.GetType().Name;
		}

		private void NotifyPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
