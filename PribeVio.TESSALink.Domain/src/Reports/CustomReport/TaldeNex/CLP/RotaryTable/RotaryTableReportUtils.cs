/*
 * Static helpers that shape measurement rows for the rotary table report. FillFieldNameRotaryTable
 * turns a label field and its reading field into one row, whose text combines the label's value
 * with a unit or limit. The AddInfo methods add fixed text rows to a section's row list after its
 * field rows are built, inserting at fixed positions or appending, and each returns the same list
 * it was given.
 */
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.RotaryTable
{
    public class RotaryTableReportUtils
    {
        /// <summary>
        /// Appends one fixed note row at the end, so it works on any list, including an empty one.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoRotaryTableAdapter(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nPerform Ultrasonic Test (UT) for the hinge pins pin per ASTM A388. \r\n\r\nNote: Round bottom pits and erosion are acceptable as long as the defect is less than 1/16” deep.",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// Inserts four label rows, one after each of the first four original rows. Starting from
        /// a, b, c, d, the insert at 1 gives a, Style, b, c, d. The insert at 3 puts Dimension A
        /// after b, and the insert at 5 puts Dimension B after c. At 7 the index equals the count,
        /// so Taper is appended after d. With fewer than four original rows a later Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoRotaryTableBowlWear(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(1, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nStyle:",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            rotaryTableMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nDimension A:",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            rotaryTableMeasurementList.Insert(5, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nDimension B:",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            rotaryTableMeasurementList.Insert(7, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nTaper:",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            return rotaryTableMeasurementList;
        }
        /// <summary>
        /// Inserts a diameter label after the first row and appends a minimum row. Starting from a,
        /// b, c the list becomes a, label, b, c, and the minimum row then goes in at index 4, the
        /// end of the list. At least three original rows are needed.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoRotaryTableHingePinWear(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(1, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nHinge Pin Diameter (Two places):",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            rotaryTableMeasurementList.Insert(4, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Min: 3.343”",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            return rotaryTableMeasurementList;
        }
        /// <summary>
        /// Inserts the gap label after the first row, so the list must already hold at least one
        /// row.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoRotaryTableMasterBushing(List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList)
        {
            rotaryTableMeasurementList.Insert(1, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "\r\nGap A-B:",
                FieldValue = string.Empty,
                IsPassFail = false
            });
            return rotaryTableMeasurementList;
        }

        /// <summary>
        /// The row text starts with the label's value, followed by a unit or limit chosen by how
        /// the name begins; GAP A-B may appear anywhere in the name. For example, the value "3.5"
        /// with a Dimension A name gives "3.5 inches". Style and Dimension A rows carry no reading
        /// and are not pass/fail. The others take their reading from
        /// CriticalLoadPathReportUtils.CheckValue and are pass/fail. A name that matches no case
        /// returns a row with default values.
        /// </summary>
        public static CriticalLoadPathReportModelMeasurement FillFieldNameRotaryTable(string fieldName, string value, FormField formFieldValue)
        {
            CriticalLoadPathReportModelMeasurement criticalLoadPathReportModelMeasurement = new CriticalLoadPathReportModelMeasurement();
            if (fieldName.ToUpper().StartsWith("STYLE"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + " #1, #2, or #3";
                criticalLoadPathReportModelMeasurement.FieldValue = string.Empty;
                criticalLoadPathReportModelMeasurement.IsPassFail = default;
            }
            if (fieldName.ToUpper().StartsWith("DIMENSION A"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + " inches";
                criticalLoadPathReportModelMeasurement.FieldValue = string.Empty;
                criticalLoadPathReportModelMeasurement.IsPassFail = default;
            }
            if (fieldName.ToUpper().StartsWith("DIMENSION B"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + "  inches, Max: See Table";
                criticalLoadPathReportModelMeasurement.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                criticalLoadPathReportModelMeasurement.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("TAPER"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + " inches, Min: 9.0”";
                criticalLoadPathReportModelMeasurement.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                criticalLoadPathReportModelMeasurement.IsPassFail = true;
            }
            if (fieldName.ToUpper().Contains("GAP A-B"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + "  inches, \r\nMax: 0.0625”";
                criticalLoadPathReportModelMeasurement.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                criticalLoadPathReportModelMeasurement.IsPassFail = true;
            }
            if (fieldName.ToUpper().StartsWith("HINGE PIN DIAMETER"))
            {
                criticalLoadPathReportModelMeasurement.FieldName = value + " inches,";
                criticalLoadPathReportModelMeasurement.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                criticalLoadPathReportModelMeasurement.IsPassFail = true;
            }
            return criticalLoadPathReportModelMeasurement;
        }
    }
}
