 
/*
 * Names the units a measurement value can be expressed in: angle, length, weight, volume,
 * pressure, temperature, resolution, energy, power, electrical, sound, frequency, counted
 * quantity, time, velocity, flow and UV intensity. The quantity each unit belongs to appears only
 * in its summary. The enum carries no conversion factors or grouping. Every member has a fixed
 * integer, 0 through 75 with no gaps, so the stored numbers stay the same if members are
 * reordered. Because Degree is 0, a MeasurementUnit field that is never assigned reads as Degree,
 * not as an unknown unit.
 */
namespace PribeVio.Ignite.Measurements
{
	/// <summary>
	/// With StringEnumConverter, Newtonsoft.Json writes each member as the text in its EnumMember
	/// Value rather than as its number or its C# name, and it reads that same text back. Several of
	/// these texts differ from the member names: ShortTons is written as "Tons (short)", MetricTons
	/// as "Metric Tons", PoundsPerSquareInch as "Pounds per Square Inch", and uWPerCm2 as "µW/cm2".
	/// Renaming a member therefore leaves the JSON unchanged, but editing a Value changes it, and
	/// JSON written with the old text will no longer read back. System.Text.Json does not use this
	/// Newtonsoft attribute.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum MeasurementUnit
	{
		/// <summary>
		/// Angle measured in degree
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Degree")]
		Degree = 0,
		/// <summary>
		/// Length measured in feet
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Feet")]
		Feet = 1,
		/// <summary>
		/// Length measured in meters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Meters")]
		Meters = 2,
		/// <summary>
		/// Length measured in centimeters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Centimeters")]
		Centimeters = 3,
		/// <summary>
		/// Length measured in yards
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Yards")]
		Yards = 4,
		/// <summary>
		/// Length measured in inches
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Inches")]
		Inches = 5,
		/// <summary>
		/// Length measured in kilometers
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kilometers")]
		Kilometers = 6,
		/// <summary>
		/// Length measured in millimeters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Millimeters")]
		Millimeters = 7,
		/// <summary>
		/// Length measured in decimeters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Decimeter")]
		Decimeter = 8,
		/// <summary>
		/// Length measured in miles
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Mile")]
		Mile = 9,
		/// <summary>
		/// Weight measured in pounds
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Pounds")]
		Pounds = 10,
		/// <summary>
		/// Weight measured in kilograms
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kilograms")]
		Kilograms = 11,
		/// <summary>
		/// Weight measured in Kilonewtons
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kilonewtons")]
		Kilonewtons = 12,
		/// <summary>
		/// Weight measured in Kilopounds (kips)
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kips")]
		Kips = 13,
		/// <summary>
		/// Weight measured in short tons
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Tons (short)")]
		ShortTons = 14,
		/// <summary>
		/// Weight measured in long tons
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Tons (long)")]
		LongTons = 15,
		/// <summary>
		/// Weight measured in metric tons
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Metric Tons")]
		MetricTons = 16,
		/// <summary>
		/// Weight measured in grams
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Grams")]
		Grams = 17,
		/// <summary>
		/// Weight measured in ounces
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Ounces")]
		Ounces = 18,
		/// <summary>
		/// Weight measured in Milligrams
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Milligrams")]
		Milligrams = 19,
		/// <summary>
		/// Volume measured in Milliliters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Milliliter")]
		Milliliter = 20,
		/// <summary>
		/// Volume measured in Liters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Liter")]
		Liter = 21,
		/// <summary>
		/// Volume measured in Kiloliters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kiloliter")]
		Kiloliter = 22,
		/// <summary>
		/// Volume measured in Cubic Centimeters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Centimeter")]
		CubicCentimeter = 23,
		/// <summary>
		/// Volume measured in Cubic Meters
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Meter")]
		CubicMeter = 24,
		/// <summary>
		/// Volume measured in Fluid Ounces
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Fluid Ounce")]
		FluidOunce = 25,
		/// <summary>
		/// Volume measured in Cups
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cup")]
		Cup = 26,
		/// <summary>
		/// Volume measured in Gallons
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Gallon")]
		Gallon = 27,
		/// <summary>
		/// Volume measured in Barrels
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Barrel")]
		Barrel = 28,
		/// <summary>
		/// Volume measured in Cubic Inches
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Inch")]
		CubicInch = 29,
		/// <summary>
		/// Volume measured in Cubic Feet
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Foot")]
		CubicFoot = 30,
		/// <summary>
		/// Pressure measured in Pounds Per Square Inch
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Pounds per Square Inch")]
		PoundsPerSquareInch = 31,
		/// <summary>
		/// Pressure measured in Kilopascals
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kilopascals")]
		Kilopascals = 32,
		/// <summary>
		/// Pressure measured in Bars
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Bars")]
		Bars = 33,
		/// <summary>
		/// Pressure measured in Pascals
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Pascals")]
		Pascals = 34,
		/// <summary>
		/// Pressure measured in Megapascals
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Megapascals")]
		Megapascals = 35,
		/// <summary>
		/// Pressure measured in Millibars
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Millibars")]
		Millibars = 36,
		/// <summary>
		/// Temperature measured in Celsius
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Celsius")]
		Celsius = 37,
		/// <summary>
		/// Temperature measured in Farenheit
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Farenheit")]
		Farenheit = 38,
		/// <summary>
		/// Temperature measured in Kelvin
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kelvin")]
		Kelvin = 39,
		/// <summary>
		/// Resolution measured in Lines Per Inch
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Lines Per Inch")]
		LinesPerInch = 40,
		/// <summary>
		/// Resolution measured in Dots Per Inch
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Dots Per Inch")]
		DotsPerInch = 41,
		/// <summary>
		/// Energy measured in Joules
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Joule")]
		Joule = 42,
		/// <summary>
		/// Power measured in Watts
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Watt")]
		Watt = 43,
		/// <summary>
		/// Energy measured in Calories
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Calorie")]
		Calorie = 44,
		/// <summary>
		/// Energy measured in British Thermal Units
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"British Thermal Unit")]
		BritishThermalUnit = 45,
		/// <summary>
		/// Current measured in Amps
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Amps")]
		Amps = 46,
		/// <summary>
		/// Voltage measured in Volt
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Volt")]
		Volt = 47,
		/// <summary>
		/// Resistance measured in Ohm
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Ohm")]
		Ohm = 48,
		/// <summary>
		/// Sound level measured in Decibel
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Decibel")]
		Decibel = 49,
		/// <summary>
		/// Frequency measured in Hertz
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Hertz")]
		Hertz = 50,
		/// <summary>
		/// Quantity measured in counts
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Count")]
		Count = 51,
		/// <summary>
		/// Quantity measured in each
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Each")]
		Each = 52,
		/// <summary>
		/// Quantity measured in pieces
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Pieces")]
		Pieces = 53,
		/// <summary>
		/// Quantity measured in sets
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Set")]
		Set = 54,
		/// <summary>
		/// Quantity measured in dozens
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Dozen")]
		Dozen = 55,
		/// <summary>
		/// Quantity measured in pallets
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Pallet")]
		Pallet = 56,
		/// <summary>
		/// Quantity measured in bunches
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Bunch")]
		Bunch = 57,
		/// <summary>
		/// Quantity measured in bundles
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Bundle")]
		Bundle = 58,
		/// <summary>
		/// Quantity measured in cycles
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cycles")]
		Cycles = 59,
		/// <summary>
		/// Time measured in milliseconds
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Milliseconds")]
		Milliseconds = 60,
		/// <summary>
		/// Time measured in seconds
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Second")]
		Second = 61,
		/// <summary>
		/// Time measured in Minutes
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Minute")]
		Minute = 62,
		/// <summary>
		/// Time measured in Hours
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Hour")]
		Hour = 63,
		/// <summary>
		/// Time measured in Days
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Day")]
		Day = 64,
		/// <summary>
		/// Time measured in Weeks
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Week")]
		Week = 65,
		/// <summary>
		/// Time measured in Months
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Month")]
		Month = 66,
		/// <summary>
		/// Time measured in Years
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Year")]
		Year = 67,
		/// <summary>
		/// Velocity measured in meters per second
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Meters per second")]
		MetersPerSecond = 68,
		/// <summary>
		/// Velocity measured in kilometers per hour
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Kilometers per Hour")]
		KilometersPerHour = 69,
		/// <summary>
		/// Velocity measured in miles per hour
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Miles per Hour")]
		MilesPerHour = 70,
		/// <summary>
		/// Velocity measured in knots
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Knots")]
		Knots = 71,
		/// <summary>
		/// Flow measured in cubic meters per second
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Meters per Second")]
		CubicMetersPerSecond = 72,
		/// <summary>
		/// Flow measured in cubic feet per second
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Cubic Feet per second")]
		CubicFeetPerSecond = 73,
		/// <summary>
		/// Flow measured in gallons per minute
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"Gallons per Minute")]
		GallonsPerMinute = 74,
		/// <summary>
		/// UV intensity measured in µW/cm2
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"µW/cm2")]
		uWPerCm2 = 75,
	}
}
