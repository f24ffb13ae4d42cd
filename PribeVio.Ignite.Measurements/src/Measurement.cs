/*
 * Holds a number together with the unit it is expressed in, works out which group that unit
 * belongs to, and converts the number to other units. The group is never stored; it is recomputed
 * from the current unit by a switch each time it is read. GetAll and GetDefaults build fixed
 * catalogs of unit and group pairs from scratch on each call. Convert looks up converters in a
 * public static registry keyed by source unit and hands the measurement to the converter for its
 * current unit. That registry is shared by every instance and can be changed at runtime, so an
 * entry added or removed anywhere changes what Convert accepts for all measurements.
 * MeasurementUnitConverter supplies the base converter behaviour, which returns the input
 * unchanged when it is already in the target unit.
 */
using PribeVio.Ignite.Measurements.MeasurementUnitConverters.Count;
using PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length;
using PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass;
using PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PribeVio.Ignite.Measurements
{
    /// <summary>
    /// The primary constructor parameters are used only to initialise the two properties, and
    /// neither is checked. For example, new Measurement(12, MeasurementUnit.Inches) reads back as
    /// Value 12 in group Length. A unit value outside the switch below is still accepted here. It
    /// fails only later: reading MeasurementGroup throws, and so does Convert to any other unit,
    /// because ContainsKey finds no entry for it.
    /// </summary>
    public class Measurement(double value, MeasurementUnit measurementUnit)
    {
        /// <summary>
        /// Parameterless form that sets Value to 0 and the unit to the default value of
        /// MeasurementUnit; both properties are settable, so they can be filled in afterwards.
        /// </summary>
        private Measurement() : this(default, default) { }
        /// <summary>
        /// Derived from MeasurementUnit on every read and never stored, so changing the unit
        /// changes the group. A unit not listed in the switch throws rather than falling into a
        /// group.
        /// </summary>
        public MeasurementGroup MeasurementGroup
        {
            // Each arm maps a unit to a group, and that mapping is the only thing that decides the
            // group. For example, Kilonewtons and Kips read as Mass, and Amps and Volt read as
            // Power. An instance made by the private constructor holds default(MeasurementUnit),
            // so reading this throws unless that value is one of the units listed. The error is a
            // plain System.Exception, so a caller must catch Exception itself to handle it.
            // Convert never reads this property, so the grouping has no effect on which
            // conversions pass its checks.
            get 
            {
                // Each unit should appear in exactly one arm. A unit added to MeasurementUnit must
                // also be added here, or reading MeasurementGroup for it throws.
                return MeasurementUnit switch
                {
                    MeasurementUnit.Feet or
                    MeasurementUnit.Meters or
                    MeasurementUnit.Centimeters or
                    MeasurementUnit.Yards or
                    MeasurementUnit.Inches or
                    MeasurementUnit.Kilometers or
                    MeasurementUnit.Millimeters or
                    MeasurementUnit.Decimeter or
                    MeasurementUnit.Mile
                    => MeasurementGroup.Length,

                    MeasurementUnit.Pounds or
                    MeasurementUnit.Kilograms or
                    MeasurementUnit.Kilonewtons or
                    MeasurementUnit.Kips or
                    MeasurementUnit.ShortTons or
                    MeasurementUnit.LongTons or
                    MeasurementUnit.MetricTons or
                    MeasurementUnit.Grams or
                    MeasurementUnit.Ounces or
                    MeasurementUnit.Milligrams
                    => MeasurementGroup.Mass,

                    MeasurementUnit.PoundsPerSquareInch or
                    MeasurementUnit.Kilopascals or
                    MeasurementUnit.Bars or
                    MeasurementUnit.Pascals or
                    MeasurementUnit.Megapascals or
                    MeasurementUnit.Millibars
                    => MeasurementGroup.Pressure,

                    MeasurementUnit.Milliliter or
                    MeasurementUnit.Liter or
                    MeasurementUnit.Kiloliter or
                    MeasurementUnit.CubicCentimeter or
                    MeasurementUnit.CubicMeter or
                    MeasurementUnit.FluidOunce or
                    MeasurementUnit.Cup or
                    MeasurementUnit.Gallon or
                    MeasurementUnit.Barrel or
                    MeasurementUnit.CubicInch or
                    MeasurementUnit.CubicFoot
                    => MeasurementGroup.Volume,

                    MeasurementUnit.Celsius or
                    MeasurementUnit.Farenheit or
                    MeasurementUnit.Kelvin
                    => MeasurementGroup.Temperature,

                    MeasurementUnit.LinesPerInch or
                    MeasurementUnit.DotsPerInch
                    => MeasurementGroup.Resolution,

                    MeasurementUnit.Degree
                    => MeasurementGroup.Angle,

                    MeasurementUnit.Joule or
                    MeasurementUnit.Watt or
                    MeasurementUnit.Calorie or
                    MeasurementUnit.BritishThermalUnit or
                    MeasurementUnit.Amps or
                    MeasurementUnit.Volt or
                    MeasurementUnit.Ohm or
                    MeasurementUnit.Decibel or
                    MeasurementUnit.Hertz
                    => MeasurementGroup.Power,

                    MeasurementUnit.Count or
                    MeasurementUnit.Each or
                    MeasurementUnit.Pieces or
                    MeasurementUnit.Set or
                    MeasurementUnit.Dozen or
                    MeasurementUnit.Pallet or
                    MeasurementUnit.Bunch or
                    MeasurementUnit.Bundle or
                    MeasurementUnit.Cycles
                    => MeasurementGroup.Quantity,

                    MeasurementUnit.Milliseconds or
                    MeasurementUnit.Second or
                    MeasurementUnit.Minute or
                    MeasurementUnit.Hour or
                    MeasurementUnit.Day or
                    MeasurementUnit.Week or
                    MeasurementUnit.Month or
                    MeasurementUnit.Year
                    => MeasurementGroup.Time,

                    MeasurementUnit.MetersPerSecond or
                    MeasurementUnit.KilometersPerHour or
                    MeasurementUnit.MilesPerHour or
                    MeasurementUnit.Knots
                    => MeasurementGroup.Speed,

                    MeasurementUnit.CubicMetersPerSecond or
                    MeasurementUnit.CubicFeetPerSecond or
                    MeasurementUnit.GallonsPerMinute
                    => MeasurementGroup.FlowRate,

                    MeasurementUnit.uWPerCm2
                    => MeasurementGroup.LightIntensity,

                    _ => throw new Exception("Invalid measurement unit.")
                };
            }
        }
        /// <summary>
        /// Mutable. Setting this after construction does not rescale Value; the number is only
        /// reinterpreted in the new unit.
        /// </summary>
        public MeasurementUnit MeasurementUnit { get; set; } = measurementUnit;
        /// <summary>
        /// Value is always read in whatever MeasurementUnit holds at that moment. There is no range
        /// check, so negative numbers, NaN and infinities are stored as given and passed unchanged
        /// to the converters. The private constructor leaves it at 0.
        /// </summary>
        public double Value { get; set; } = value;
        /// <summary>
        /// Builds a new array on every call, so callers may modify the result without affecting
        /// later calls. Entries are grouped by MeasurementGroup, and each unit is listed once.
        /// </summary>
        public static MeasurementUnitGroup[] GetAll()
        {
            // Order within a group is the order callers receive; it is not alphabetical in every
            // group, so do not rely on sorting.
            return
              [
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Centimeters},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Feet},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Inches},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Kilometers},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Meters},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Millimeters},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Decimeter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Yards},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Mile},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Grams},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Kilograms},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Kilonewtons},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Kips},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.LongTons},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.MetricTons},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Milligrams},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Ounces},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Pounds},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.ShortTons},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.Bars},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.Kilopascals},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.Megapascals},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.Pascals},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.PoundsPerSquareInch},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.Millibars},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Milliliter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Liter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Kiloliter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.CubicCentimeter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.CubicMeter},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.FluidOunce},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Cup},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Gallon},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.Barrel},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.CubicInch},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Volume, Unit = MeasurementUnit.CubicFoot},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Temperature, Unit = MeasurementUnit.Celsius},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Temperature, Unit = MeasurementUnit.Farenheit},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Temperature, Unit = MeasurementUnit.Kelvin},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Resolution, Unit = MeasurementUnit.LinesPerInch},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Resolution, Unit = MeasurementUnit.DotsPerInch},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Joule},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Watt},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Calorie},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.BritishThermalUnit},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Amps},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Volt},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Ohm},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Decibel},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Power, Unit = MeasurementUnit.Hertz},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Count},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Each},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Pieces},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Set},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Dozen},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Pallet},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Bunch},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Bundle},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Quantity, Unit = MeasurementUnit.Cycles},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Milliseconds},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Second},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Minute},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Hour},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Day},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Week},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Month},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Time, Unit = MeasurementUnit.Year},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Speed, Unit = MeasurementUnit.MetersPerSecond},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Speed, Unit = MeasurementUnit.KilometersPerHour},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Speed, Unit = MeasurementUnit.MilesPerHour},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Speed, Unit = MeasurementUnit.Knots},

                new MeasurementUnitGroup(){Group = MeasurementGroup.FlowRate, Unit = MeasurementUnit.CubicMetersPerSecond},
                new MeasurementUnitGroup(){Group = MeasurementGroup.FlowRate, Unit = MeasurementUnit.CubicFeetPerSecond},
                new MeasurementUnitGroup(){Group = MeasurementGroup.FlowRate, Unit = MeasurementUnit.GallonsPerMinute},

                new MeasurementUnitGroup(){Group = MeasurementGroup.LightIntensity, Unit = MeasurementUnit.uWPerCm2},

                new MeasurementUnitGroup(){Group = MeasurementGroup.Angle, Unit = MeasurementUnit.Degree},
              ];
        }
        /// <summary>
        /// One default unit each for Length, Mass and Pressure only. Other groups have no entry
        /// here, so a lookup by group must handle a missing default.
        /// </summary>
        public static MeasurementUnitGroup[] GetDefaults()
        {
            // Feet, Pounds and PoundsPerSquareInch are the defaults; each also has a converter
            // registered in _measurementUnitConverters.
            return new MeasurementUnitGroup[]
            {
                new MeasurementUnitGroup(){Group = MeasurementGroup.Length, Unit = MeasurementUnit.Feet},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Mass, Unit = MeasurementUnit.Pounds},
                new MeasurementUnitGroup(){Group = MeasurementGroup.Pressure, Unit = MeasurementUnit.PoundsPerSquareInch}
            };
        }
        /// <summary>
        /// Converts this measurement into targetMeasurementUnit. Both the source unit and the
        /// target unit must have a registered converter, otherwise this throws.
        /// </summary>
        public Measurement Convert(MeasurementUnit targetMeasurementUnit)
        {
            // Returns the same instance, not a copy, when no conversion is needed. A caller that
            // later sets Value or MeasurementUnit on the result also changes this object.
            if (MeasurementUnit == targetMeasurementUnit)
            {
                // This check runs before the registry is consulted, so a same-unit request never
                // needs a converter. For example, a measurement in Celsius converted to Celsius
                // comes back without an error. Converting that same measurement to Kelvin throws,
                // because neither unit has a registered converter.
                return this; 
            }
            else if(_measurementUnitConverters.ContainsKey(MeasurementUnit) && _measurementUnitConverters.ContainsKey(targetMeasurementUnit))
            {
                // Safe to index directly because ContainsKey succeeded on the line above. Another
                // thread removing the key in between would make this throw KeyNotFoundException.
                var conv = _measurementUnitConverters[MeasurementUnit];
                // Only the source unit's converter is used. The target unit is checked only for
                // having some registry entry, and the two units' groups are never compared. So
                // Feet to Pounds passes both ContainsKey checks and reaches the Feet converter;
                // what happens next depends on that converter. The converter receives this
                // instance, not a copy, and whatever it returns is passed straight back to the
                // caller.
                return conv.Convert(this, targetMeasurementUnit);
            } 
            else
            {
                // Thrown for any unit without a registered converter, including units that GetAll
                // lists. Examples are the Volume, Temperature and Time units and Decimeter.
                throw new Exception("Measurement unit not supported for conversion.");
            }
        }

        /// <summary>
        /// Registry keyed by source unit; adding an entry here is what makes a unit convertible
        /// through Convert. ConcurrentDictionary allows entries to be added or read from several
        /// threads. It is seeded once from the dictionary literal, which throws at type
        /// initialization if a key is duplicated.
        /// </summary>
        public static ConcurrentDictionary<MeasurementUnit, IMeasurementUnitConverter> _measurementUnitConverters =
            new(
                new Dictionary<MeasurementUnit, IMeasurementUnitConverter>
                {
                    { MeasurementUnit.Feet, new FeetMeasurementUnitConverter() },
                    { MeasurementUnit.Meters, new MetersMeasurementUnitConverter() },
                    { MeasurementUnit.Centimeters, new CentimetersMeasurementUnitConverter() },
                    { MeasurementUnit.Yards, new YardsMeasurementUnitConverter() },
                    { MeasurementUnit.Inches, new InchesMeasurementUnitConverter() },
                    { MeasurementUnit.Kilometers, new KilometersMeasurementUnitConverter() },
                    { MeasurementUnit.Millimeters, new MillimetersMeasurementUnitConverter() },
                    { MeasurementUnit.Pounds, new PoundsMeasurementUnitConverter() },
                    { MeasurementUnit.Grams, new GramsMeasurementUnitConverter() },
                    { MeasurementUnit.Kilograms, new KilogramsMeasurementUnitConverter() },
                    { MeasurementUnit.LongTons, new LongTonsMeasurementUnitConverter() },
                    { MeasurementUnit.MetricTons, new MetricTonsMeasurementUnitConverter() },
                    { MeasurementUnit.Milligrams, new MilligramsMeasurementUnitConverter() },
                    { MeasurementUnit.Ounces, new OuncesMeasurementUnitConverter() },
                    { MeasurementUnit.ShortTons, new ShortTonsMeasurementUnitConverter() },
                    { MeasurementUnit.PoundsPerSquareInch, new PoundsPerSquareInchMeasurementUnitConverter() },
                    { MeasurementUnit.Kilopascals, new KilopascalsMeasurementUnitConverter() },
                    { MeasurementUnit.Bars, new BarsMeasurementUnitConverter() },
                    { MeasurementUnit.Pascals, new PascalsMeasurementUnitConverter() },
                    { MeasurementUnit.Megapascals, new MegapascalsMeasurementUnitConverter() },
                    { MeasurementUnit.Count, new CountMeasurementUnitConverter() }
                });
    }
}
