/*
 * Adds fixed instruction rows to traveling block auxiliary measurement lists, and builds short
 * labels for deflection and radius fields from the text that follows "):" in the field name.
 */
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using System.Collections.Generic;
using static System.String;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockAuxiliary
{
    public class TravelingBlockAuxiliaryReportUtils
    {
        /// <summary>
        /// Puts a groove-check heading at the top of the list and a chart note at the end. The
        /// caller's list is changed in place.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoSheaveGroove(List<CriticalLoadPathReportModelMeasurement> travelingBlockAuxiliaryMeasurementList)
        {
            travelingBlockAuxiliaryMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement() { FieldName = "Check the groove diameter using a sheave gage(2-1/8” diameter wire rope).\r\n\r\nDetermine if sheaves pass or fail the sheave groove check per diagram shown:", FieldValue = Empty, IsPassFail = false });
            travelingBlockAuxiliaryMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "Note: See Appendix A for sheave groove radius chart.", FieldValue = Empty, IsPassFail = false });
            return travelingBlockAuxiliaryMeasurementList;
        }

        public static List<CriticalLoadPathReportModelMeasurement> AddInfoTravelingAux(List<CriticalLoadPathReportModelMeasurement> travelingBlockAuxiliaryMeasurementList)
        {
            // Insert at index 3 needs at least three rows already in the list, or it throws
            // ArgumentOutOfRangeException.
            travelingBlockAuxiliaryMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement() { FieldName = "\r\nNote: If the sheave gates are lifted for the following task, they must be secured before performing. \r\nMeasure maximum sheave wobble at the sheave rim in the direction of the axis of the main shaft.", FieldValue = Empty, IsPassFail = false });
            travelingBlockAuxiliaryMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "Max: 0.034” total\r\n\r\nMPI load bearing surface(shaded) Perform Ultrasonic Test(UT) of the becket pins per ASTM A388.\r\nNote: Defects less than 1/16” deep are acceptable.", FieldValue = Empty, IsPassFail = false });
            return travelingBlockAuxiliaryMeasurementList;
        }

        public static string FillFieldNameTravelingBloclAuxCustom(string fieldName, string value, string valueRadius)
        {
            if (fieldName.Contains("DEFLECTION"))
            {
                // Takes three characters after the first "):" found from index 1 and trims them.
                // For example, "WOBBLE DEFLECTION (IN): A1" with value 0.02 gives "A1: 0.02
                // inches". Without "):" the search gives -1, so the slice starts at index 1. Fewer
                // than three remaining characters throws. DEFLECTION is tested before RADIUS, and
                // both tests are case-sensitive on the untrimmed name.
                return fieldName.Trim().Substring((fieldName.Trim().IndexOf("):", 1)) + 2, 3).Trim() + ": " + value + " inches";
            }
            else if (fieldName.Contains("RADIUS"))
            {
                // Uses the same three-character label. A null valueRadius is shown as "N/A", so
                // "GROOVE RADIUS (IN): B" gives "Sheave B - N/A".
                return "Sheave " + fieldName.Trim().Substring((fieldName.Trim().IndexOf("):", 1)) + 2, 3).Trim() + " - " + (valueRadius ?? "N/A");
            }
            // A name with neither keyword gives an empty string.
            return Empty;
        }
    }
}
