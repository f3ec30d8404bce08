/*
 * Loads sets of time constants (tau values) from an XML resource once, one set per TauValues
 * element, each filled from its range elements, and hands them out by zero-based set index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Conversion;
using SolbeLor.SpectanoEngine.Common.Data;
namespace SolbeLor.SpectanoEngine.Data {
	public static class TimeConstants {
		static List<OneBasedList<double>> tauValues;

		static TimeConstants() {
			tauValues=new List<OneBasedList<double>>();
			System.Xml.XmlDocument doc=new System.Xml.XmlDocument();

			doc.LoadXml(Properties.Resources.TimeConstants);

			foreach(System.Xml.XmlNode node in doc.GetElementsByTagName("TauValues")) {
				OneBasedList<double> set=new OneBasedList<double>();
				tauValues.Add(set);
				foreach(System.Xml.XmlNode rangeNode in ((System.Xml.XmlElement)node).GetElementsByTagName("range")) {
					AddValues(set,((System.Xml.XmlElement)rangeNode));
				}
			}
		}

		public static OneBasedList<double> TimeContantSet(int index) {
			return new OneBasedList<double>(tauValues[index]);
		}

		public static int NumberOfSets {
			get {
				return tauValues.Count;
			}
		}

		private static void AddValues(OneBasedList<double> list,System.Xml.XmlElement rangeElement) {
			double from=rangeElement.Attributes["from"].Value.ToDouble();
			double to=rangeElement.Attributes["to"].Value.ToDouble();
			double step=rangeElement.Attributes["step"].Value.ToDouble();
			// Stepping in decimal avoids binary rounding drift, so e.g. 0.1 to 0.5 by 0.1 lands
			// exactly on 0.5.
			for(decimal d=(decimal)from;d<=(decimal)to;d+=(decimal)step) {
				list.Add((double)d);
			}
			// Appends the end value when the step overshoots it, e.g. 1 to 10 by 4 gives 1, 5, 9
			// and then 10. The check covers the whole set, so a value already added by an earlier
			// range is not added twice.
			if(!list.Contains(to)) list.Add(to);
		}

	}
}
