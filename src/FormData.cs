/*
 * Holds the customer's entries from the request form as plain settable properties: contact data,
 * roll and bearing text fields, yes/no questions with their free-text details, signal outputs and
 * the kind of request. The constructor sets each yes/no question and both environment choices to
 * NotSet, so an unanswered question can be told apart from a No. The fieldbus choice starts at
 * NoAmplifier instead, and the date at today's date. Text properties start as null.
 */
using System;

namespace MKB2.src
{
	/// <summary>
	/// The customer's request form on page 3, as MkbPdfCreator writes it into the PDF.
	/// </summary>
	public class FormData
	{
		public FormData()
		{
			ElevatedTemperatureRange = YesNoNotSet.NotSet;
			Atex = YesNoNotSet.NotSet;
			AggressiveMedia = YesNoNotSet.NotSet;
			RegulatorRequested = YesNoNotSet.NotSet;
			ElevatedProtectionClass = YesNoNotSet.NotSet;
			DistanceSensoreAmplifierGreaterThanTwenty = YesNoNotSet.NotSet;
			SensorEnvironment = SensorEnvironment.NotSet;
			AmplifierEnvironment = AmplifierEnvironment.NotSet;
			FieldbusAmplifier = FieldbusAmplifier.NoAmplifier;
			// Formatted once, when the object is built, with the current culture's short date
			// pattern; it does not change if the form stays open past midnight.
			Date = DateTime.Today.ToShortDateString();
		}

		public string Company { get; set; }
		public string Name { get; set; }
		public string Street { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Date { get; set; }

		public string Wellenzapfendurchmesser { get; set; }
		public string Walzendurchmesser { get; set; }
		public string VorgesehenesStehlager { get; set; }

		public YesNoNotSet ElevatedTemperatureRange { get; set; }
		public string ElevatedTemparatureRangeMaxValue { get; set; }
		public YesNoNotSet Atex { get; set; }
		public YesNoNotSet AggressiveMedia { get; set; }
		public string AggressiveMediaType { get; set; }
		public YesNoNotSet ElevatedProtectionClass { get; set; }
		public string ElevatedProtectionClassIp { get; set; }
		public YesNoNotSet DistanceSensoreAmplifierGreaterThanTwenty { get; set; }
		public string DistanceCableLength { get; set; }
		public SensorEnvironment SensorEnvironment { get; set; }
		public string SensorEnvironmentIp { get; set; }
		public AmplifierEnvironment AmplifierEnvironment { get; set; }
		public YesNoNotSet RegulatorRequested { get; set; }

		/// <summary>
		/// Two independent flags, so both signal outputs can be requested together, or neither.
		/// </summary>
		public bool SignalOutputsMinusTenToTenVolts { get; set; }
		public bool SignalOutputsFourToTwentymA { get; set; }
		public FieldbusAmplifier FieldbusAmplifier { get; set; }
		public string FieldbusAmplifierText { get; set; }

		public string Remarks { get; set; }
		public bool RequestConsulting { get; set; }
		public bool RequestCatalog { get; set; }
		public bool RequestQuotation { get; set; }
		public string RequestPieces { get; set; }
	}
}
