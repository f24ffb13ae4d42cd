/*
 * Adds fixed instruction rows to traveling block main sections and builds sheave labels from the
 * third colon-separated part of a field name.
 */
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using System.Collections.Generic;
using System.Linq;
using static System.String;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockMain
{
    public class TravelingBlockMainReportUtils
    {
        /// <summary>
        /// The flag selects the notes. When it is false, a wobble note goes in at index 3 and a
        /// becket pin note at the end. When it is true, a groove heading goes at the top and a
        /// chart note at the end. The list is changed in place and returned.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoInMeansurement(List<CriticalLoadPathReportModelMeasurement> travelingBlockMainMeasurementList, bool containShave)
        {
            if (!containShave)
            {
                // Insert at index 3 needs at least three rows already in the list, or it throws
                // ArgumentOutOfRangeException.
                travelingBlockMainMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement() { FieldName = "\r\nNote: If the sheave gates are lifted for the following task, they must be secured before performing.\r\nMeasure maximum sheave wobble at the sheave rim in the direction of the axis of the main shaft.", FieldValue = Empty, IsPassFail = false });
                travelingBlockMainMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "MPI load bearing surface (shaded) \r\nPerform Ultrasonic Test(UT) of the becket pins per ASTM A388. \r\nNote: Defects less than 1/16” deep are acceptable", FieldValue = Empty, IsPassFail = false });
            }
            else
            {
                travelingBlockMainMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement() { FieldName = "Check the groove diameter using a sheave gage(2 - 1 / 8” diameter wire rope).\r\n\r\nDetermine if sheaves pass or fail the sheave groove check per diagram shown:", FieldValue = Empty, IsPassFail = false });
                travelingBlockMainMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "Note: See Appendix A for sheave groove radius chart.", FieldValue = Empty, IsPassFail = false });
            }

            return travelingBlockMainMeasurementList;
        }

        public static string FillFieldNameGrooveWear(string fieldName, string value)
        {
            // Takes the first non-space character of the third colon-separated part. "A: B: C"
            // with value 0.25 gives "C: 0.25 inches". Fewer than two colons throws
            // IndexOutOfRangeException, and an empty third part makes First throw.
            return $"{fieldName.Split(':')[2].Trim().First()}: {value} inches";
        }

        public static string FillFieldNameMain(string fieldName, string value)
        {
            // Uses the same letter as FillFieldNameGrooveWear, so "A: B: C" gives "Sheave C -
            // value", or "Sheave C - N/A" when the value is null.
            return $"Sheave {fieldName.Split(':')[2].Trim().First()} - {value ?? "N/A"}";
        }
    }
}
