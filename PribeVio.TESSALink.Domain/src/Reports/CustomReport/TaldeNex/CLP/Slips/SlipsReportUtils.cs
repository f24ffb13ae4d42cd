/*
 * Builds the rows of a slips critical-load-path report. The AddInfo methods change the caller's
 * measurement list in place. Each inserts label rows at fixed indexes, so that every label lands
 * just above the measurement rows it introduces. The labels have empty values and are not
 * pass/fail, and the methods return the same list. FillFieldNameTopDriveCustomFieldName turns one
 * form field into a pass/fail row, pairing the entered reading with the limit chosen by the field
 * name's prefix.
 */
using System;
using System.Collections.Generic;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips
{
    public class SlipsReportUtils
    {
        /// <summary>
        /// Index 0 puts the label ahead of every existing row; an empty list is accepted and ends
        /// up holding only this row.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoSlipsCenteringCylinder(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Centering Cylinder Hinge Hole Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// Works like the centering-cylinder variant, with the ram label at index 0.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoSlipsCenteringRam(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Centering Ram Hinge Hole Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// Each index counts the rows already inserted. With original rows m0, m1, m2 the result is
        /// A, m0, Hinge, m1, Bore, m2, so each label sits above one measurement. The list must
        /// start with at least two rows, or the last Insert throws ArgumentOutOfRangeException.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoSlipsStationary(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Dimension A (Total Clearance):",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            // The leading \r\n starts the label on a new line in the rendered text.
            rotaryTableMeasurementList.Insert(2, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nHinge Pin Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            rotaryTableMeasurementList.Insert(4, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nBore Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// With rows m0, m1, m2 the result is Hole, m0, m1, Pin, m2, so the hole label covers two
        /// readings. The list needs at least two rows, or Insert(3) throws.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoSlipsTopCover(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Top Cover Hinge Hole Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            rotaryTableMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nTop Cover Hinge Pin Diameter:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// Prefixes are tested on the upper-cased name, so matching ignores case, and fieldName
        /// must not be null. The checks are separate ifs rather than else-if, so a later match
        /// would overwrite an earlier one. A name matching none of them yields a row with the
        /// model's default values.
        /// </summary>
        public static CriticalLoadPathReportModelMeasurement FillFieldNameTopDriveCustomFieldName(string fieldName, string value, FormField formFieldValue)
        {
            CriticalLoadPathReportModelMeasurement measurementReport = new CriticalLoadPathReportModelMeasurement();

            if (fieldName.ToUpper().StartsWith("DIMENSION A") || fieldName.ToUpper().StartsWith("BORE DIAMETER"))
            {
                // Only a null value becomes N/A; an empty string gives " inches, Max: See Table".
                measurementReport.FieldName = $"{value ?? "N/A"} inches, Max: See Table";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("HINGE PIN DIAMETER"))
            {
                measurementReport.FieldName = $"{value ?? "N/A"} inches, Min: See Table";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("CENTERING CYLINDER") || fieldName.ToUpper().StartsWith("CENTERING RAM"))
            {
                measurementReport.FieldName = $"{value ?? "N/A"}  inches, Max: 1.40”";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("TOP COVER HINGE HOLE"))
            {
                // Here an empty value also becomes N/A, so "" gives "N/A inches, Max: 1.52”".
                var data = string.IsNullOrEmpty(value) ? "N/A" : value;
                measurementReport.FieldName = $"{data} inches, Max: 1.52”";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("TOP COVER HINGE PIN"))
            {
                measurementReport.FieldName = $"{value ?? "N/A"} inches, Min: 1.49”";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }


            return measurementReport;
        }
    }
}
