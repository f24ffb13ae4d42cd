/*
 * Adds fixed instruction and note rows to a crown block measurement list and builds the labels for
 * paired sheave diameter rows. Both are called from FillCrownBlockForm in
 * CrownBlockReportDomainService.
 */
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.CrownBlock
{
    class CrownBlockReportUtils
    {
        /// <summary>
        /// Changes the given list in place and returns the same instance. Only containDiameter
        /// picks the branch: true puts the instructions first, false inserts them at index 3.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoInMeansurement(List<CriticalLoadPathReportModelMeasurement> crownBlockMeasurementList, bool containDiameter, bool containShave)
        {
            if (containDiameter)
            {
                crownBlockMeasurementList.Insert(0, new CriticalLoadPathReportModelMeasurement()
                {
                    FieldName = "Check the sheave grooves for wear using a sheave groove gauge. \r\n" +
                    "Note: The sheave wire diameter is 2 - 1/8”.\r\n\r\n" +
                    "Determine if sheaves pass or fail the sheave groove check per diagram shown:",
                    FieldValue = string.Empty,
                    IsPassFail = false
                });

                crownBlockMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
                {
                    FieldName = "Note: See Appendix A for sheave drawings and sheave groove radius chart if needed.",
                    FieldValue = string.Empty,
                    IsPassFail = false
                });
            }
            else 
            { 
                // The text lands after the first three rows; List.Insert throws
                // ArgumentOutOfRangeException if the list has fewer than three items.
                crownBlockMeasurementList.Insert(3, new CriticalLoadPathReportModelMeasurement()
                {
                    FieldName = "\r\nCheck the groove diameter using a sheave gage(2 - 1 / 8” diameter wire rope).\r\n" +
                        "Determine if sheaves pass or fail the sheave groove check per diagram shown:",
                    FieldValue = string.Empty,
                    IsPassFail = false
                });

                crownBlockMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
                {
                    FieldName = "Note: See Appendix A for sheave drawings and sheave groove radius chart.",
                    FieldValue = string.Empty,
                    IsPassFail = false
                });
            }

            // The shared default rows go after the section-specific ones.
            CriticalLoadPathReportUtils.AddInfoMeasurementDefault(crownBlockMeasurementList);
            return crownBlockMeasurementList;
        }

        public static string FillFieldName(string fieldName, string value)
        {
            // Split with no arguments splits on whitespace, so the last element is the final word
            // of the name.
            var replacedValue = fieldName.Split();

            // Characters outside \w are stripped from the last word: "SHEAVE DIAMETER #3" with
            // "Pass" gives "Sheave 3 - Pass", and a null value shows "N/A".
            return $"Sheave {Regex.Replace(replacedValue[^1], @"[^\w\d]", "")} - " + (value ?? "N/A");
        }
    }
}
