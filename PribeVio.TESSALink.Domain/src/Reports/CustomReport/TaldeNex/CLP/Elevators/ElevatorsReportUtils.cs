/*
 * Formats elevator inspection data for the critical load path report. FillFieldNameCustom turns
 * one form field into a measurement row. The row's label holds the entered value, its unit and any
 * fixed or formula limit, and its printed value comes from CriticalLoadPathReportUtils.CheckValue.
 * FillSectionNameCustom takes a section's list of rows and inserts headings, notes, instructions
 * and limit rows at fixed positions. The section name chooses the positions, and for a few
 * sections the description does too. Neither method keeps state, but every insert position assumes
 * a fixed number and order of rows in the section it is applied to.
 */
using System.Collections.Generic;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Elevators
{
    /// <summary>
    /// Report helpers for elevator inspection sections. They build labelled measurement rows and
    /// insert heading, note and instruction rows so a section prints in inspection order.
    /// </summary>
    public class ElevatorsReportUtils
    {
        /// <summary>
        /// Upper-case field-name prefixes that get elevator-specific formatting. Some entries
        /// appear more than once, so a lookup here behaves the same whichever copy it finds.
        /// </summary>
        public static readonly string[] CustomFieldNameList =
        {
            "BEARING BUSH ID",
            "BODY BUSHING FITMENT BORE",
            "BODY BUSHINGS INNER DIAMETER",
            "BOTTOM BORE MAXIMUM (CALCULATED)",
            "BUSHING CENTER BORE DIAMETER",
            "CENTER BORE TAPER ANGLE",
            "DOOR BUSHING FITMENT BORE",
            "DOOR HINGE PINS DIAMETER",
            "DOOR HINGE-PIN OUTER DIAMETERS",
            "DOOR PIN BUSHING INNER DIAMETER",
            "DOOR TO BODY BUSHING FITMENT",
            "DOOR TO BODY BUSHINGS INNER",
            "DOOR TO LATCH BUSHING FITMENT",
            "DOOR TO LATCH BUSHINGS INNER",
            "ELEVATOR EAR DIMENSION \"D\"",
            "ELEVATOR EAR RADIUS \"R\"",
            "HINGE PIN (UT)",
            "HINGE PIN BODY BORE DIAMETER",
            "HINGE PIN BORE DIAMETER",
            "HINGE PIN OUTER DIAMETER",
            "LATCH HINGE-PIN BUSHING FITMENT",
            "LATCH HINGE-PIN BUSHINGS INNER",
            "LATCH ID FITMENT",
            "LATCH PIN (UT)",
            "LATCH PIN BORE DIAMETER",
            "LATCH PIN BUSHING INNER",
            "LATCH PIN DIAMETER",
            "LATCH PIN OUTER DIAMETER",
            "MAXIMUM ALLOWABLE DRILL COLLAR SIZE (CALCULATED)",
            "MAXIMUM WORN BORE (CALCULATED)",
            "MEASURE THE HINGE PIN HOLE CLEARANCE",
            "MEASUREMENT \"X\"",
            "MEASUREMENT \"E\"",
            "MEASUREMENT \"Y\"",
            "MEASUREMENT \"R\"",
            "MIN. REQ. TOOL JOINT OD (CALCULATED)",
            "SETTING RING INNER DIAMETER",
            "TOP BORE MINIMUM (CALCULATED)",
            "TOTAL CLEARANCE '\"A\"",
            "TOTAL CLEARANCE \"A\"",
            "TOTAL CLEARANCE \"B\"",
            "DOOR HINGE PINS (UT)",
            "NOMINAL BUSHING ID",
            "TOOL JOINT OD (INCHES)",
            "DRILL COLLAR OUTER DIAMETER",
            "NOMINAL SIZE",
            "MEASURE THE CLEARANCE BETWEEN",
            "MEASURE THE CLEARANCE ALL",
            "TRY TO OPEN THE LATCH",
            "MINIMUM REQUIRED TOOL JOINT OD (CALCULATED, INCHES)",
            "ULTRASONIC TEST (UT) INSPECTION:  HINGE PIN (UT, % LOSS)",
            "ULTRASONIC TEST (UT) INSPECTION:  LATCH PIN (UT, % LOSS)",
            "MIN. REQ. TOOL JOINT OD (CALCULATED, INCHES)",
            "TOOL JOINT OD",
            "MEASURE CLEARANCE BETWEEN",
            "MEASURE THE CLEARANCE ALL",
            "CHECK IF DISTANCE BETWEEN",
            "CHECK THAT THE LATCH DOES",
            "CHECK THAT THE LATCH IS A MINIMUM",
            "CHECK IF LOCK ENGAGES",
            "PULL ON LOCK HANDLE",
            "CHECK IF THE CLEARANCE BETWEEN LATCH AND THE DOOR IS",
            "PULL ON LOCK HANDLE TO BRING LATCH AGAINST",
            "CHECK THAT THE LATCH LOCK HOOK HAS A MINIMUM CLEARANCE",
            "CHECK IF THE CLEARANCES BETWEEN THE LATCH DOOR AND LUG",
            "CHECK THAT IF THE LOCK IS BETWEEN",
            "CHECK IF DISTANCE BETWEEN",
            "CHECK THAT THE DISTANCE BETWEEN",
            "CHECK IF THE LOCK ENGAGES",
            "AFTER THE LOAD TEST, CHECK",
            "CHECK FOR CLEARANCE OF MINIMUM",
            "CHECK IF THE CLEARANCE BETWEEN THE BOTTOM SIDE FROM THE LATCH LOCK AND THE DOOR GUIDE IS MINIMUM 1/16\" WHEN THE DOOR IS WEDGED UP (INCHES)",
            "CHECK THAT THE CLEARANCE BETWEEN",
            "CHECK THAT THE LOCK HOOK HAS",
            "WITH THE ELEVATOR CLOSED",
            "BOX OUTER DIAMETER (INCHES)"
        };

        /// <summary>
        /// Builds one measurement row. The label is the value plus its unit and, where the field
        /// has one, the allowed minimum or maximum. The value is read from formFieldValue, not from
        /// the value argument. Field names are upper-cased before matching, so a name matches
        /// whatever its case. Section names from options are compared exactly as given.
        /// </summary>
        public static
            CriticalLoadPathReportModelMeasurement FillFieldNameCustom
            (string fieldName, string value,
                FormField formFieldValue, Options options)
        {
            // A new measurement object is built on every call, so each row is its own instance.
            // fieldName must not be null, because every check calls ToUpper on it and that throws
            // NullReferenceException. ToUpper without arguments follows the current culture.
            // options is read only for names starting with "LATCH PIN DIAMETER" or "LATCH PIN BORE
            // DIAMETER", because && stops before SectionName otherwise. For those names a null
            // options or a null SectionName throws NullReferenceException.
            CriticalLoadPathReportModelMeasurement
                criticalLoadPathReportModelMeasurement =
                    new CriticalLoadPathReportModelMeasurement();
            // A null value prints as "N/A inches". Every later step either replaces this text or
            // appends to it.
            string vHeader = (value ?? "N/A") + " inches";
            // Rows start as pass/fail. Only the reference inputs below turn it off.
            bool isPassFail = true;

            // Nominal sizes and the tool joint and drill collar ODs are inputs to the limits, not
            // checks, so they carry no pass/fail mark. "TOOL JOINT OD (INCHES)" must match
            // exactly, while the others match as prefixes.
            if (fieldName.ToUpper().StartsWith("NOMINAL BUSHING ID")
                || fieldName.ToUpper()
                    .Equals("TOOL JOINT OD (INCHES)")
                || fieldName.ToUpper().StartsWith(
                    "DRILL COLLAR OUTER DIAMETER")
                || fieldName.ToUpper().StartsWith("NOMINAL SIZE"))
                isPassFail = false;

            // UT readings are percent loss, not inches, so this replaces the text instead of
            // appending to it. It has no "N/A" fallback: a null value gives just " % loss",
            // because concatenating null yields an empty string. The limit suffixes below come
            // after this step, so they would still be appended to the replaced text.
            if (fieldName.ToUpper().StartsWith("DOOR HINGE PINS (UT)")
                || fieldName.ToUpper().StartsWith("LATCH PIN (UT)")
                || fieldName.ToUpper().StartsWith("HINGE PIN (UT)")
                || fieldName.ToUpper().StartsWith(
                    "ULTRASONIC TEST (UT) INSPECTION:  HINGE PIN (UT, % LOSS")
                || fieldName.ToUpper().StartsWith(
                    "ULTRASONIC TEST (UT) INSPECTION:  LATCH PIN (UT, % LOSS)")
            )
                vHeader = value + " % loss";

            // The limit goes on its own line. "\r\n" is a line break in the printed cell.
            if (fieldName.ToUpper().StartsWith("CENTER BORE TAPER ANGLE"))
                vHeader += " degrees\r\nMin: 16 degrees";

            // This limit depends on the nominal bushing ID, so it is printed as a formula rather
            // than a number.
            if (fieldName.ToUpper().StartsWith("BUSHING CENTER BORE DIAMETER"))
                vHeader += ", \r\nMax: Nominal ID + 0.25”";

            // Fixed limits are appended after the unit text, so a value of "2.20" prints "2.20
            // inches, Min: 2.14”". Each check is a separate if, not else-if, so a name matching
            // several prefixes would collect every matching suffix in source order.
            if (fieldName.ToUpper().StartsWith("DOOR HINGE-PIN OUTER DIAMETERS"))
                vHeader += ", Min: 2.14”";

            // The same field name carries different limits depending on the section. This one only
            // applies when the section name is exactly "Elevator Hinge Pin Inspection", and the
            // one further down only when it is "Elevator Hinge Inspection". The match is exact and
            // case-sensitive.
            if (fieldName.ToUpper().StartsWith("LATCH PIN DIAMETER")
                && options.SectionName.Equals("Elevator Hinge Pin Inspection"))
                vHeader += ", Min: 1.95”";

            // Only the row whose name contains "MEASUREMENT 1" gets the limit. The rows that
            // follow it in the same group print without one.
            if (fieldName.ToUpper().StartsWith("BODY BUSHINGS INNER DIAMETERS")
                || fieldName.ToUpper().StartsWith("DOOR TO BODY BUSHINGS INNER"))
                if (fieldName.ToUpper().Contains("MEASUREMENT 1"))
                    vHeader += ", Max: 2.19”";

            // This is the group limit for the body bushing fitment and door to body fitment rows,
            // and only the first measurement's label gets the 2.36” maximum. Contains is a plain
            // substring test, so a name holding "MEASUREMENT 12" also contains "MEASUREMENT 1".
            if (fieldName.ToUpper().StartsWith("BODY BUSHING FITMENT BORES")
                || fieldName.ToUpper().StartsWith(
                    "DOOR TO BODY BUSHING FITMENT"))
                if (fieldName.ToUpper().Contains("MEASUREMENT 1"))
                    vHeader += ", Max: 2.36”";

            // The same first-measurement rule applies to the door to latch and latch hinge-pin
            // inner diameters, with a 1.99” maximum. For example, "Door to Latch Bushings Inner
            // Diameters Measurement 1" with value "1.97" prints "1.97 inches, Max: 1.99”".
            if (fieldName.ToUpper().StartsWith("DOOR TO LATCH BUSHINGS INNER")
                || fieldName.ToUpper().StartsWith(
                    "LATCH HINGE-PIN BUSHINGS INNER"))
                if (fieldName.ToUpper().Contains("MEASUREMENT 1"))
                    vHeader += ", Max: 1.99”";

            // Two conditions must both hold here. The outer test needs a door-to-latch, latch
            // hinge-pin or latch ID fitment name, and the inner test needs "MEASUREMENT 1", or a
            // name starting with "LATCH ID FITMENT".
            if (fieldName.ToUpper().StartsWith(
                    "DOOR TO LATCH BUSHING FITMENT") ||
                fieldName.ToUpper().StartsWith(
                    "LATCH HINGE-PIN BUSHING FITMENT") ||
                fieldName.ToUpper().StartsWith("LATCH ID FITMENT"))
                if (fieldName.ToUpper().Contains("MEASUREMENT 1")
                    || fieldName.ToUpper().StartsWith("LATCH ID FITMENT"))
                    vHeader += ", Max: 2.16”";

            // Door hinge pins get a minimum, so "3.20" prints "3.20 inches, Min: 3.14”". This
            // prefix differs from "DOOR HINGE PINS (UT)", so the UT rows for the same pins do not
            // get this limit.
            if (fieldName.ToUpper().StartsWith("DOOR HINGE PINS DIAMETER"))
                vHeader += ", Min: 3.14”";

            // The hinge pin body bore gets a fixed maximum. "HINGE PIN BORE DIAMETER", without
            // "BODY", is a different prefix and receives no limit in this method.
            if (fieldName.ToUpper().StartsWith("HINGE PIN BODY BORE DIAMETER"))
                vHeader += ", Max: 3.18”";

            // Unlike the grouped checks above, this one tests the prefix and "MEASUREMENT 1" in a
            // single condition, with the same effect. A "Measurement 1" name gets ", Max: 3.19”",
            // while "Measurement 2" keeps the bare value and unit.
            if (fieldName.ToUpper().StartsWith("DOOR PIN BUSHING INNER DIAMETER")
                && fieldName.ToUpper().Contains("MEASUREMENT 1"))
                vHeader += ", Max: 3.19”";

            // The door bushing fitment bore limit also applies to the first measurement only. A
            // value of "3.30" on that row prints "3.30 inches, Max: 3.34”".
            if (fieldName.ToUpper().StartsWith("DOOR BUSHING FITMENT BORE")
                && fieldName.ToUpper().Contains("MEASUREMENT 1"))
                vHeader += ", Max: 3.34”";

            // This is the "Elevator Hinge Inspection" counterpart of the 1.95” minimum above. For
            // that section the latch pin gets a maximum instead.
            if (fieldName.ToUpper().StartsWith("LATCH PIN DIAMETER")
                && options.SectionName.Equals("Elevator Hinge Inspection"))
                vHeader += ", Max: 2.94”";

            // The && binds tighter than ||. The section check therefore only restricts the latch
            // pin bore. Latch pin bushing and bearing bush names get 2.99” in any section.
            if ((fieldName.ToUpper().StartsWith("LATCH PIN BORE DIAMETER")
                 && options.SectionName.Equals("Elevator Hinge Inspection")
                 || (fieldName.ToUpper().StartsWith("LATCH PIN BUSHING INNER")
                     || fieldName.ToUpper().StartsWith("BEARING BUSH ID"))))
                vHeader += ", Max: 2.99”";

            // This limit depends on the box OD entered in the same section, so it is printed as a
            // formula.
            if (fieldName.ToUpper().StartsWith("SETTING RING INNER DIAMETER"))
                vHeader += ", \r\nMax: Box OD – 0.25”";

            // The finished label becomes FieldName. FillSectionNameCustom can later append a
            // suffix to this text, as its SX block does for rows at fixed positions.
            criticalLoadPathReportModelMeasurement.FieldName = vHeader;
            // The printed value comes from the form field through the shared CLP helper. The raw
            // value string only feeds the label.
            criticalLoadPathReportModelMeasurement.FieldValue =
                CriticalLoadPathReportUtils.CheckValue(formFieldValue);
            // Reference inputs get false. Every other row keeps true, including rows whose label
            // got no limit suffix at all.
            criticalLoadPathReportModelMeasurement.IsPassFail = isPassFail;

            // The row is returned on its own and not added to any list, so placing it within its
            // section is left to the caller.
            return criticalLoadPathReportModelMeasurement;
        }

        /// <summary>
        /// Inserts heading, note and instruction rows into a section's measurement list. It changes
        /// the list it is given and returns that same list. Each insert index counts rows already
        /// inserted earlier in the same block, so reordering, adding or removing an insert shifts
        /// every later position. Insert throws ArgumentOutOfRangeException when an index is greater
        /// than the current count, so each section needs at least as many measured rows as its
        /// largest index assumes. Section names are matched by case-sensitive prefix. A section
        /// with no matching block is returned unchanged.
        /// </summary>
        public static
            List<CriticalLoadPathReportModelMeasurement>
            FillSectionNameCustom(
                List<CriticalLoadPathReportModelMeasurement>
                    elevatorsMeasurementList, string sectionName,
                string description = null)
        {
            // Each block below tests sectionName on its own, with no else, so a name that began
            // with the prefixes of two blocks would receive both sets of inserts. A null
            // sectionName throws NullReferenceException here. With original rows r0–r4 this block
            // gives r0, Note, r1, r2, Door Hinge Pins (UT):, r3, Latch Pin (UT):, r4. It needs at
            // least four original rows, or Insert(6) throws.
            if (sectionName.StartsWith("ELEVATOR COMPONENTS INSPECTION"))
            {
                // Index 1 puts the note after the first row. The later indices 4 and 6 count this
                // note.
                elevatorsMeasurementList.Insert(1,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Note: Remove hinge pins and doors for following task.",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // After the note, index 4 lands above the fourth original row, r3, so that row is
                // the one printed under the door hinge pin UT header.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door Hinge Pins (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 6 counts both earlier inserts and lands above the fifth original row, r4.
                // With exactly four original rows it appends at the end, and nothing follows this
                // header.
                elevatorsMeasurementList.Insert(6,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // The three prefixes share one layout, so the plain, air-operated and manual drillpipe
            // bushing sections get identical headers at identical positions. Insert(6) needs six
            // rows present after three headers, which means at least three original rows. With
            // exactly three, the last header ends the list.
            if (sectionName.StartsWith(
                    "ELEVATOR DRILLPIPE BUSHING WEAR INSPECTION") ||
                sectionName.StartsWith(
                    "AIR OPERATED ELEVATOR DRILLPIPE BUSHING WEAR INSPECTION") ||
                sectionName.StartsWith(
                    "MANUAL ELEVATORS DRILLPIPE BUSHING INSPECTION"))
            {
                // Each header at 0, 2, 4 and 6 lands directly above one measured row. For example,
                // with original rows a, b, c and d the result is H1 a H2 b H3 c H4 d.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Nominal Bushing ID:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 is one past the first original row, because the header at 0 has already
                // shifted r0 to index 1.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Bushing Center Bore Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 skips two headers and two measured rows, so it needs at least two
                // original rows.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Tool Joint OD:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // The calculated minimum tool joint OD header comes last and lands above r3 when
                // the list has one.
                elevatorsMeasurementList.Insert(6,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min. Req. Tool Joint OD (calculated):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // Both rows go above all measured rows. Insert accepts an index equal to the count, so
            // Insert(0) and then Insert(1) succeed even on an empty list, and this block never
            // throws for lack of rows.
            if (sectionName.StartsWith("ELEVATOR CENTER BORE 18"))
            {
                // The tool note goes first. The header inserted next at 1 then sits between this
                // note and the original first row.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Note: A contour gage and protractor is required for this inspection task.",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // The taper angle header is followed by the original first row. If that row's name
                // starts with "CENTER BORE TAPER ANGLE", FillFieldNameCustom gives it the
                // 16-degree minimum.
                elevatorsMeasurementList.Insert(1,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Center Bore Taper Angle:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // For rows r0–r3 the result is Drill Collar Outer Diameter:, r0, Top Bore Minimum
            // (calculated):, r1, Bottom Bore Maximum (calculated):, r2, Maximum Allowable Drill
            // Collar Size (calculated):, r3. At least three original rows are needed before the
            // last insert.
            if (sectionName.StartsWith("ELEVATOR BORE WEAR")
                || sectionName.StartsWith(
                    "AIR ELEVATOR BORE WEAR (ZIP-LIFT RECESS) INSPECTION") ||
                sectionName.StartsWith(
                    "MANUAL ELEVATORS - ELEVATOR BORE WEAR (ZIP-LIFT RECESS) INSPECTION"))
            {
                // Same pattern: one header above each of the first four measured rows.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Drill Collar Outer Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 follows the header at 0 and the first measured row. A row starting with
                // "DRILL COLLAR OUTER DIAMETER" is one that FillFieldNameCustom marks as not
                // pass/fail.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Top Bore Minimum (calculated):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // The bottom bore maximum header goes at index 4, which counts two headers and two
                // measured rows.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Bottom Bore Maximum (calculated):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 6 needs six rows already present: three headers plus at least three
                // originals.
                elevatorsMeasurementList.Insert(6,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Maximum Allowable Drill Collar Size (calculated):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // This block adds two headers, Nominal Size: above r0 and Maximum Worn Bore
            // (calculated): above r1. Insert(2) needs at least one original row, and with exactly
            // one the second header ends the list.
            if (sectionName.StartsWith("ELEVATOR CASING AND NON-UPSET") ||
                sectionName.StartsWith(
                    "MANUAL ELEVATORS - CASING/ TUBING COLLAR TYPE BORE WEAR INSPECTION (SJX/DSJX)"))
            {
                // Nominal size is a reference input, and FillFieldNameCustom gives rows starting
                // with "NOMINAL SIZE" no pass/fail mark.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Nominal Size:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 sits after the header and the first measured row, so every row from r1
                // on prints after this header.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Maximum Worn Bore (calculated):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // The three hinge sections share ten headers. Traced from r0, the first two headers
            // take one row each (r0, r1). The next four headers take four rows each (r2–r17), and
            // the four latch headers take two rows each (r18–r23). All rows from r24 on fall after
            // the last header. Insert(33) needs at least 24 original rows.
            if (sectionName.StartsWith(
                    "ELEVATOR HINGE PIN INSPECTION (BX3)")
                || sectionName.StartsWith(
                    "ELEVATOR HINGE INSPECTION (BX4-50 & 4-75)")
                || sectionName.StartsWith("ELEVATOR HINGE INSPECTION (BX5)"))
            {
                // Some headers sit above a group of measured rows. The gaps between indices give
                // the group sizes: rows 5–8 follow "1. Body Bushings…", and 10–13 follow the
                // fitment bores. The numbered headers keep the printed numbering, not the order in
                // which they appear.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door Hinge-Pin Outer Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 lands above r1, the latch pin reading. Its limit suffix in
                // FillFieldNameCustom depends on options.SectionName, not on this sectionName.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 lands above r2, and this header opens the first four-row group, r2–r5.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "1. Body Bushings Inner Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // The index 9 counts the three headers already inserted at 0, 2 and 4.
                elevatorsMeasurementList.Insert(9,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Body Bushing Fitment Bores:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 14 is four measured rows past the header at 9. That puts r6–r9 under the
                // fitment bores header, and r10 starts this group.
                elevatorsMeasurementList.Insert(14,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "3. Door to Body Bushings Inner Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 19 again leaves four measured rows, r10–r13, under the door to body inner
                // diameters header.
                elevatorsMeasurementList.Insert(19,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door to Body Bushing Fitment Bores:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 24 closes the fourth four-row group, r14–r17. From here on the groups
                // shrink to two rows each.
                elevatorsMeasurementList.Insert(24,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "2. Door to Latch Bushings Inner Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 27 leaves two rows, r18 and r19, under the door to latch inner diameters
                // header.
                elevatorsMeasurementList.Insert(27,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door to Latch Bushing Fitment Bores:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 30 leaves r20 and r21 under the door to latch fitment bores header.
                elevatorsMeasurementList.Insert(30,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "4. Latch Hinge-Pin Bushings Inner Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 33 leaves r22 and r23 under the latch hinge-pin inner diameters header. It
                // requires 33 rows present, nine headers plus 24 originals, and every original row
                // from r24 on prints under this last header.
                elevatorsMeasurementList.Insert(33,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Hinge-Pin Bushing Fitment Bores:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // BX7 has its own layout of ten headers. Traced from r0: r0, r1 and the five rows
            // r2–r6 go under the first three headers, and r7–r9 under the fitment bore. Then r10,
            // r11 and r12 take one header each, r13–r14 go under the bushing inner diameter, r15
            // under latch ID fitment, and r16 on under bearing bush. Insert(25) needs at least 16
            // original rows.
            if (sectionName.StartsWith("ELEVATOR HINGE INSPECTION (BX7)"))
            {
                // The header at 0 sits above r0. If that row's name starts with "DOOR HINGE PINS
                // DIAMETER", FillFieldNameCustom gives it the 3.14” minimum.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door Hinge Pins Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 places this header above r1, the second original row.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Hinge Pin Body Bore Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 puts this header above r2, opening a five-row group.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door Pin Bushing Inner Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // The gap from 4 to 10 leaves five measured rows under "Door Pin Bushing Inner
                // Diameter:".
                elevatorsMeasurementList.Insert(10,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Door Bushing Fitment Bore:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 14 leaves three rows, r7–r9, under the door bushing fitment bore header
                // before this one.
                elevatorsMeasurementList.Insert(14,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "3. Door to Body Bushings Inner Diameters:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 16 leaves a single row, r10, under the previous header.
                elevatorsMeasurementList.Insert(16,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 18 leaves r11 under Latch Pin Diameter:. FillFieldNameCustom gives a latch
                // pin bore name its 2.99” maximum only when options.SectionName is exactly
                // "Elevator Hinge Inspection".
                elevatorsMeasurementList.Insert(18,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Bore Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 20 leaves r12 under the latch pin bore header, and two rows, r13 and r14,
                // follow this one.
                elevatorsMeasurementList.Insert(20,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Bushing Inner Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 23 skips two measured rows after the header at 20.
                elevatorsMeasurementList.Insert(23,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch ID Fitment Bore:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 25 leaves r15 under latch ID fitment. Every original row from r16 on
                // prints under the bearing bush header, and with exactly 16 original rows this
                // header ends the list.
                elevatorsMeasurementList.Insert(25,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Bearing Bush ID:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // Traced from rows r0, r1, r2…, the result is Measurement “X”, r0, r1, Min: See Table,
            // Measurement “Y”, r2, …, Min: See Table. The X header covers exactly two rows and Y
            // covers all the rest. At least two original rows are needed for Insert(3).
            if (sectionName.StartsWith("ELEVATOR EARS WEAR INSPECTION")
                || sectionName.StartsWith(
                    "MANUAL ELEVATORS - ELEVATOR EARS (ELEVATOR LINK CONTACT SURFACE) WEAR INSPECTION (SBX7)"))
            {
                // The "Min: See Table" rows follow their measurements. The last one is appended at
                // the end rather than inserted, so it stays last whatever the list length.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Measurement “X”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 3 follows the X header and two measured rows.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min: See Table",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 is right after the limit row, so the Y header opens the group that
                // starts at r2.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Measurement “Y”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Add appends after every row in the list. With exactly two original rows, the Y
                // header and this limit row end the list with nothing between them.
                elevatorsMeasurementList.Add(
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min: See Table",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // Rows r0–r2 stay above the UT text, giving r0, r1, r2, UT text, Hinge Pin (UT):, r3,
            // Latch Pin (UT):, r4. At least four original rows are needed, or Insert(6) throws.
            if (sectionName.StartsWith("AIR OPERATED ELEVATORS INSPECTION"))
            {
                // The long UT procedure text goes at index 3. The pin headers at 4 and 6 each
                // label one reading after it.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Ultrasonic Test (UT) Inspection. UT hinge and latch pins using ASTM A388/ A388M11 back reflection method." +
                            "Record and report a loss of back reflection by 50 % Full Screen Height(FSH) or any indication 30 % FSH." +
                            "Set Back Reflection to 100 % FSH.",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 is directly after the text, so no measured row separates the procedure
                // from the hinge pin header.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Hinge Pin (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 6 counts the text and the hinge header, so r3 is the only row under Hinge
                // Pin (UT):.
                elevatorsMeasurementList.Insert(6,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // For rows r0–r6 the result is the note, then seven headers each followed by one row:
            // Total Clearance “A”: r0, Hinge Pin Outer Diameter: r1, and so on to Elevator Ear
            // Dimension “D”: r6 with any later rows. Insert(13) needs at least six original rows.
            if (sectionName.StartsWith(
                    "AIR ELEVATOR WEAR INSPECTION (WEAR DRAWINGS)")
                || sectionName.StartsWith(
                    "MANUAL ELEVATOR - WEAR DATA INSPECTION"))
            {
                // The note takes index 0, so the headers start at 1 and then sit at every second
                // index.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Note: Refer to Appendix G for wear limits.",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 1 is right after the note, so no measured row sits between the note and
                // the first header.
                elevatorsMeasurementList.Insert(1,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Total Clearance “A”:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 3 leaves r0 alone under Total Clearance “A”:.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Hinge Pin Outer Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 5 leaves one row, r1, under the hinge pin outer diameter header.
                elevatorsMeasurementList.Insert(5,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Hinge Pin Bore Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 7 leaves r2 under the hinge pin bore header, and r3 follows this one.
                elevatorsMeasurementList.Insert(7,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Total Clearance “B”:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 9 leaves r3 as the only Total Clearance “B” row.
                elevatorsMeasurementList.Insert(9,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Outer Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 11 leaves r4 under the latch pin outer diameter header, and r5 follows
                // this one.
                elevatorsMeasurementList.Insert(11,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin Bore Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 13 needs 13 rows present: seven inserts plus at least six originals. The
                // rows from r6 onward print under ear dimension “D”.
                elevatorsMeasurementList.Insert(13,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Elevator Ear Dimension “D”:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // Traced from r0, the result is r0, r1, clearance instruction, r2, Min: 0.125”, faces
            // instruction, lug-pin instruction, r3, r4, Min: 0.063”, Max: 0.093”, r5…. The faces
            // instruction has no measured row of its own and sits between the limit and the next
            // instruction. Insert(9) needs at least five original rows.
            if (sectionName.StartsWith(
                    "AIR OPERATED ELEVATORS - LATCH AND LUG INSPECTION")
                || sectionName.StartsWith(
                    "MANUAL ELEVATORS - LATCH AND LUG INSPECTION (G SERIES)"))
            {
                // Limit rows such as "Min: 0.125”" are inserted after the rows they bound. The
                // instruction rows are inserted before them.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Measure clearance between the latch and the door lug at the top and bottom (Figure 3):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 4 comes after the instruction at 2 and one measured row, r2, so this
                // minimum bounds that single reading.
                elevatorsMeasurementList.Insert(4,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min: 0.125”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 5 follows the limit row directly.
                elevatorsMeasurementList.Insert(5,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Check that the latch and lug faces make contact and are parallel(Figure 4)",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 6 follows the faces instruction directly and pushes r3 to index 7.
                elevatorsMeasurementList.Insert(6,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Measure the clearance all around the lug pin(Figure 5):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 9 leaves two measured rows, at 7 and 8, between the lug-pin instruction
                // and this range.
                elevatorsMeasurementList.Insert(9,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min: 0.063”, Max: 0.093”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // The result is r0, pry-bar instruction, r1, Min: 0.125”, r2…. Only r1 sits between
            // the instruction and its limit. At least two original rows are needed for Insert(3).
            if (sectionName.StartsWith(
                    "AIR OPERATED ELEVATORS - LATCH AND BODY INSPECTION")
                || sectionName.StartsWith(
                    "MANUAL ELEVATORS - LATCH AND BODY INSPECTION (G SERIES)"))
            {
                // Index 1 keeps the first original row above the instruction.
                elevatorsMeasurementList.Insert(1,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName =
                            "Try to open the latch by prying the latch between body and latch with a pry bar. Measure clearance as shown (Figure 1):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 3 follows the instruction and one measured row.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Min: 0.125”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // Manual sections put the UT headers one position earlier than the air-operated block,
            // at 3 and 5, because no procedure text is inserted before them.
            if (sectionName.StartsWith("MANUAL ELEVATORS INSPECTION"))
            {
                // The result is r0, r1, r2, Hinge Pin (UT):, r3, Latch Pin (UT):, r4…. At least
                // four original rows are needed, or Insert(5) throws.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Hinge Pin (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 5 counts the hinge header, so r3 is the single hinge pin reading.
                elevatorsMeasurementList.Insert(5,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Latch Pin (UT):",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // In the described-section blocks, a null description and one exact description text
            // each insert a different set of rows. Any other description inserts nothing. The
            // comparison is exact, including the en dash and spacing.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS - LATCH AND LUG INSPECTION (SLX)"))
            {
                // Traced from r0, the result is r0–r3, distance check, r4, stick-out check, r5,
                // 1/8” free check, r6…. This branch needs at least six original rows.
                if (description != null && description.Equals(
                        "Manual Elevator – Latch and Lug (SLX)"))
                {
                    // Index 4 leaves the first four original rows above the first instruction.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if distance between body and door is within 1/32” and 3/64” on latch side (Figure 1, dimension P)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 6 leaves r4 alone under the distance check.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the latch does not stick out more than 1/16” above or under the latch/lug area(Figure 2)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 8 leaves r5 under the stick-out check. This insert needs eight rows
                    // present: two instructions plus six originals.
                    elevatorsMeasurementList.Insert(8,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the latch is a minimum of 1/8” free from door lugs(top and bottom, Figure 2)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }

                // This is a separate if rather than else, so a non-null description that is not
                // the exact text skips both branches. The result is r0, r1, r2, lock engagement
                // check, r3, lock handle check, r4…, and it needs four original rows.
                if (description == null)
                {
                    // Index 3 leaves three original rows above the lock check.
                    elevatorsMeasurementList.Insert(3,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if lock engages over a distance of minimum 3/16” (Figure 4)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 5 leaves r3 under the lock engagement check.
                    elevatorsMeasurementList.Insert(5,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Pull on lock handle to bring latch against stop check distance of 1/8” (min)between latch(in farthest open position) and lug (Figure 5)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }
            }

            // As in the SLX block, the description chooses between two instruction sets, and any
            // other non-null description adds nothing.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS LATCH, LUG AND BODY INSPECTION (SLX, DOUBLE DOOR)"))
            {
                // Traced: r0–r5, clearance check, r6, 1/8” free check, lock handle check, r7….
                // This branch needs at least seven original rows for the inserts at 8.
                if (description != null && description.Equals(
                        "Manual Elevator – Latch, Lug, and Body(SLX, Double Door)"))
                {
                    // Index 6 keeps six original rows above this check.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if the clearance between the latch and the door is 1/8” min. (Elevator wedged) (Figure 2)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 8 follows the clearance check and r6. The next insert pushes this row
                    // one place down.
                    elevatorsMeasurementList.Insert(8,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Pull on the lock handle to bring the latch against a stop check distance of 1 / 8” min. between latch(in farthest open position) and lug.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // This uses the same index as the previous insert, so it lands above it. The
                    // final order is "latch is a minimum…" and then "Pull on the lock handle…".
                    elevatorsMeasurementList.Insert(8,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the latch is a minimum of 1/8” free from door lugs(top and bottom, Figure 2)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }

                // Traced: lock hook check, r0, r1, latch door and lug check, r2…. This branch
                // needs at least two original rows.
                if (description == null)
                {
                    // Index 0 puts this check above every original row.
                    elevatorsMeasurementList.Insert(0,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the latch lock hook has a minimum clearance of 1/8” at the top and bottom in the door lug cavity(Figure 3)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 3 leaves r0 and r1 under the lock hook check.
                    elevatorsMeasurementList.Insert(3,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if the clearances between the latch door and lug are 1/8” minimum at the top and bottom of the door(Figure 3)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }
            }

            // The same two-way choice by description applies here, with the TA series texts.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS LATCH, LUG AND BODY INSPECTION (TA SERIES)"))
            {
                // Traced: r0–r3, 3/16” free check, r4, lug clearance check, r5, r6, lock clearance
                // check, r7…. This branch needs at least seven original rows for Insert(9).
                if (description != null && description.Equals(
                        "Manual Elevator – Latch, Lug, and Body (TA Series)"))
                {
                    // Index 4 leaves four original rows above this check.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the latch is a minimum 3/16” free from the door (Figure 1)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 6 leaves r4 under the previous check, and two rows follow this one.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the clearance between the latch and door lug is 1/8” minimum(top and bottom)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 9 skips two measured rows, r5 and r6, after the check at 6.
                    elevatorsMeasurementList.Insert(9,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if the lock is between 1/16” and 5/32” clear from the door lock surface (Figure 1)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }

                // A null description gives five instructions instead of the three
                // exact-description checks.
                if (description == null)
                {
                    // Every instruction at 0, 2, 4, 6 and 8 lands directly above one measured row.
                    elevatorsMeasurementList.Insert(0,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the distance between the body and door is within 1/32” and 1/16”.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 2 lands above r1.
                    elevatorsMeasurementList.Insert(2,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the distance between the latch and the door lug is a minimum of 3/16” (elevator is closed and latch is in the maximum opened position)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 4 lands above r2. The part numbers in the text are printed exactly as
                    // written.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the lock engages a minimum 3/8” x 3/8” behind the lock surface from the door (For 32754, 39342, 200000 it should be 7/16” x 7/16”) (Figures 1 & 2)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 6 lands above r3.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check if the clearance between the bottom side from the latch lock and the door guide is minimum 1/16” when the door is wedged up.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 8 needs eight rows present, which means at least four original rows.
                    // With exactly four, this instruction ends the list.
                    elevatorsMeasurementList.Insert(8,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "After the load test, check if the hinge pin lock bar is engaged on both sides for at least 3/16” (Figure 3) ",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }
            }

            // For the Y series, the exact description adds two checks and a null description adds
            // three.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS - LATCH, LUG AND BODY INSPECTION (Y SERIES)"))
            {
                // Traced: r0–r3, 1/4” clearance check, r4, body and door check, r5…. This branch
                // needs five original rows.
                if (description != null &&
                    description.Equals(
                        "Manual Elevator – Latch, Lug, and Body (Y Series)"))
                {
                    // Index 4 leaves four original rows above this check.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check for clearance of minimum 1/4” between latch and door lug while the elevator is closed and the latch is in the maximum opened position.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 6 leaves r4 alone under the 1/4” check.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the clearance between the body and door is within 1/32” and 1/16” while the elevator is closed and the latch is contacting the door lug",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }

                // Traced: check, r0, check, r1, check, r2…. This branch needs at least two
                // original rows.
                if (description == null)
                {
                    // Index 0 lands above r0.
                    elevatorsMeasurementList.Insert(0,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the clearance between latch and door is 1/8” minimum(elevator wedged, Figure 3) (for HYT, clearance has to be 1/4\")",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 2 lands above r1.
                    elevatorsMeasurementList.Insert(2,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that clearance between latch and door lug is 1/8” minimum (elevator wedged, top and bottom of door lug, Figure 5)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 4 lands above r2, and this is the last of the three checks.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the lock hook has a minimum clearance of 1/8”, top and bottom in the lug door cavity. (HYT not applicable, Figure 5)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }
            }

            // For SX, the exact description adds two checks, while a null description adds one
            // check and tags rows.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS - LATCH, LUG AND BODY INSPECTION (SX)"))
            {
                // Traced: r0–r3, lock handle check, r4, gap check, r5…. This branch needs five
                // original rows.
                if (description != null &&
                    description.Equals(
                        "Manual Elevator – Latch, Lug, and Body (SX)"))
                {
                    // Index 4 leaves four original rows above this check.
                    elevatorsMeasurementList.Insert(4,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Pull on lock handle to bring latch against stop check distance of 1/8” min.between latch(in farthest open position) and lug.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // Index 6 leaves r4 under the lock handle check.
                    elevatorsMeasurementList.Insert(6,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "With the elevator closed and latch at maximum open position, measure the distance between the latch and lug surface.Gap must be between 1/64” and 1/32”",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                }

                // Tagging happens only for a null description. With the exact description, the
                // rows keep their labels unchanged.
                if (description == null)
                {
                    // After inserting at 2, the four measured rows at 3–6 are tagged in place. The
                    // first two are tagged latch/lug and the next two latch/lock plate. The list
                    // therefore needs at least seven rows after the insert, or the indexer throws
                    // ArgumentOutOfRangeException.
                    elevatorsMeasurementList.Insert(2,
                        new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName =
                                "Check that the distance between the latch and lug(top and bottom) and latch and lock plate(top and bottom) is within 1/16” and 1/4\" (Figure 6)",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    // The suffix is appended to whatever FieldName the row already has. A row
                    // labelled by FillFieldNameCustom as "0.05 inches" becomes "0.05 inches
                    // (Latch/Lug)". Index 3 holds r2, the first row after the instruction.
                    elevatorsMeasurementList[3].FieldName +=
                        " (Latch/Lug)";
                    // Index 4 holds r3, the second latch/lug reading.
                    elevatorsMeasurementList[4].FieldName +=
                        " (Latch/Lug)";
                    // Index 5 holds r4, the first latch/lock plate reading.
                    elevatorsMeasurementList[5].FieldName +=
                        " (Latch//Lock Plate)";
                    // Index 6 holds r5. When this indexer or any insert throws, the changes
                    // already made to the list stay in place.
                    elevatorsMeasurementList[6].FieldName +=
                        " (Latch//Lock Plate)";
                }
            }

            // Traced: heading, r0, r1, Max: 0.032”, r2…. This block needs at least two original
            // rows.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATORS - ELEVATOR HINGE POLE CLEARANCE INSPECTION (SJX/DSJX)"))
            {
                // Index 0 puts the heading above all original rows.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Measure the Hinge Pin Hole Clearance:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 3 leaves two measured rows under the heading before the maximum row.
                elevatorsMeasurementList.Insert(3,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Max: 0.032”",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // The result is Box Outer Diameter:, r0, Setting Ring Inner Diameter:, r1…. This block
            // needs at least one original row.
            if (sectionName.StartsWith(
                    "MANUAL ELEVATOR SETTING RING WEAR INSPECTION (YT, MYT, HYT)"))
            {
                // The box OD comes first because the setting ring limit in FillFieldNameCustom is
                // expressed against it.
                elevatorsMeasurementList.Insert(0,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Box Outer Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
                // Index 2 lands above r1. With exactly one original row, this header ends the
                // list.
                elevatorsMeasurementList.Insert(2,
                    new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = "Setting Ring Inner Diameter:",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    });
            }

            // The method returns the same list object it received, now changed, so callers holding
            // the argument also see the inserts. A list whose section matches no prefix comes back
            // with the same rows.
            return elevatorsMeasurementList;
        }
    }
}
