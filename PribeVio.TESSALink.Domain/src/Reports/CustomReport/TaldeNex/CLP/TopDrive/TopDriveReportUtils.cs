/*
 * Shapes the measurement rows of a top drive critical-load-path report. Each AddInfo method edits
 * the caller's list in place and returns that same list. It either inserts label rows at fixed
 * indexes or appends inspection notes, all with empty values and IsPassFail false.
 * FillFieldNameTopDriveCustomFieldName builds one pass/fail row for a form field, taking the
 * limits from the digits written in the field name and pairing them with the entered value.
 */
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TopDrive
{
    public class TopDriveReportUtils
    {
        /**************************** Top Drive ****************************/
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTopBailPins(List<CriticalLoadPathReportModelMeasurement> topDriveMeasurementList)
        {
            // Add appends, so the note always follows the existing rows, even when the list is
            // empty.
            topDriveMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nPerform Ultrasonic Test (UT) for each bail pin per ASTM A388. \r\n\r\nNote: Round bottom pits and erosion are acceptable as long as the defect is less than 1/16” deep.",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return topDriveMeasurementList;
        }

        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTopDriveBoreId(List<CriticalLoadPathReportModelMeasurement> topDriveMeasurementList)
        {
            // Index 1 puts the label after the first row; the list needs at least one row, or
            // Insert throws ArgumentOutOfRangeException.
            topDriveMeasurementList.Insert(1, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nBore ID:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return topDriveMeasurementList;
        }

        /// <summary>
        /// Each label goes three places after the previous one, so rows m0..m5 become Upper, m0,
        /// m1, Lower, m2, m3, Shaft, m4, m5, and each label covers two readings. The list needs at
        /// least four rows for Insert(6) to succeed.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTopDriveElevatorLinkWear(List<CriticalLoadPathReportModelMeasurement> topDriveMeasurementList)
        {
            topDriveMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Upper Eye Dimension A (Two places):",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Lower Eye Dimension B (Two places):",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Insert(6, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = "Shaft Diameter Dimension C (Two places):",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            // Both notes are appended after the inserts, so they end the list whatever its length.
            topDriveMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"No more than ten indications of 1/16 inch (1.6 mm) long or greater in any continuous 6-square-inch (40 cm2) area.",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"No more than three 1/16 inch (1.6 mm) long or greater indications in a line separated by less than 1/16 inch (1.6 mm) Edge to edge.",
                FieldValue = string.Empty,
                IsPassFail = false
            });


            return topDriveMeasurementList;
        }

        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTopDriveRotatingLink(List<CriticalLoadPathReportModelMeasurement> topDriveMeasurementList)
        {
            // Rows m0..m10 become m0, m1, m2, A, m3, m4, B, m5, m6, C, m7, m8, D, m9, m10, with
            // two readings per label. Insert(12) needs at least nine rows before the call.
            topDriveMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nDimension A:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Insert(6, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nDimension B",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Insert(9, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nLink Adapter Ear Radius C (3.50 +/- 0.03)\"",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Insert(12, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nLink Adapter Ear Radius D (2.57 +/- 0.06)\"",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return topDriveMeasurementList;
        }

        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTopDriveWear(List<CriticalLoadPathReportModelMeasurement> topDriveMeasurementList)
        {
            // The tong label goes after the first row, and the UT note is appended afterwards, so
            // it stays last; at least one row is required.
            topDriveMeasurementList.Insert(1, new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nTong Damage/Wear:",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            topDriveMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
            {
                FieldName = $"\r\nPerform Ultrasonic Test (UT) to check for excess wall thickness erosion in the upper IBOP per ASTM A388. \r\n\r\nNote: Round bottom pits and erosion are acceptable as long as the defect is less than 1/16” deep.",
                FieldValue = string.Empty,
                IsPassFail = false
            });

            return topDriveMeasurementList;
        }

        /// <summary>
        /// Matching is case-sensitive here, so names must already be upper case. Later ifs
        /// overwrite earlier ones, so a name holding both RADIUS and DIAMETER ends with the See
        /// Table text. A null value prints as an empty string, and a name matching nothing yields a
        /// default row.
        /// </summary>
        public static CriticalLoadPathReportModelMeasurement FillFieldNameTopDriveCustomFieldName(string fieldName, string value, FormField formFieldValue)
        {
            CriticalLoadPathReportModelMeasurement measurementReport = new CriticalLoadPathReportModelMeasurement();

            if (fieldName.StartsWith("DIMENSION \"A\"") || fieldName.StartsWith("DIMENSION \"B\""))
            {
                // Removing every character that is not a digit or dot joins all the numbers in the
                // name. DIMENSION "A" MIN 4.25 gives 4.25, but a name holding 4.25 and 2 would
                // give 4.252.
                string minValue = Regex.Replace(fieldName, @"[^\d\.]", "");

                measurementReport.FieldName = $"{ value} inches, Min: {minValue}";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }

            if (fieldName.Contains("RADIUS"))
            {
                // The limits come from the text after the first comma, split on '/'. For RADIUS C,
                // 3.47/3.53 the min is 3.47 and the max is 3.53. A name with no comma, or with no
                // slash after it, throws IndexOutOfRangeException.
                string minValue = Regex.Replace(fieldName.Split(',')[1].Split('/')[0], @"[^\d\.]", "");
                string maxValue = Regex.Replace(fieldName.Split(',')[1].Split('/')[1], @"[^\d\.]", "");

                measurementReport.FieldName = $"{ value} inches, Min: {minValue}\", Max: {maxValue}\"";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }

            if (fieldName.Contains("BORE ID"))
            {
                string minValue = Regex.Replace(fieldName, @"[^\d\.]", "");

                measurementReport.FieldName = $"{ value} inches, Minimum: {minValue}\"";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }

            if (fieldName.Contains("TONG DAMAGE"))
            {
                // The digits taken from the name are shown as a maximum here, not a minimum.
                string maxValue = Regex.Replace(fieldName, @"[^\d\.]", "");

                measurementReport.FieldName = $"{ value} inches, Maximum: {maxValue}\"";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }

            // This block is checked last, so it replaces any earlier result for names containing
            // EYE or DIAMETER anywhere, even inside another word.
            if (fieldName.Contains("EYE") || fieldName.Contains("DIAMETER"))
            {
                measurementReport.FieldName = $"{ value} inches, Min: See Table";
                measurementReport.FieldValue = CriticalLoadPathReportUtils.CheckValue(formFieldValue);
                measurementReport.IsPassFail = true;
            }

            return measurementReport;
        }
    }
}
