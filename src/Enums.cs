/*
 * Declares the plain enumerations shared in the MKB2.src namespace; none sets explicit values, so
 * each member's number follows its declaration order starting at zero.
 */
namespace MKB2.src
{
	/// <summary>
	/// NotSet is the last member here, so default(AmplifierEnvironment) is ElectricalCabinet, not
	/// NotSet; the same holds for SensorEnvironment and YesNoNotSet.
	/// </summary>
	public enum AmplifierEnvironment
	{
		ElectricalCabinet,
		FieldEnclosure,
		NotSet,
	}

	public enum BlockPosition
	{
		None,
		Left,
		Top,
		Right,
		Bottom,
	}

	public enum FieldbusAmplifier
	{
		Profibus,
		ProfinetIO,
		EthernetIP,
		EtherCAT,
		DeviceNET,
		CANopen,
		NoAmplifier,
		FurtherAmplifier,
		CCLink,
	}

	public enum MeasureDirectionType
	{
		Left,
		Right,
		Top,
		Bottom,
		ResultForceDirection,
		Custom,
	}

	public enum RollWeightType
	{
		N,
		lb,
		kg,
	}

	public enum SensorEnvironment
	{
		Wet,
		Dry,
		NotSet,
	}

	public enum Storage
	{
		singleSided,
		dualSided,
	}

	public enum YesNoNotSet
	{
		Yes,
		No,
		NotSet,
	}
}
