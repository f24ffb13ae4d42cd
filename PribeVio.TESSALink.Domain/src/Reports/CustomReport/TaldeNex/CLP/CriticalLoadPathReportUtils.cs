/*
 * Provides shared helpers for the critical load path reports: a list of section names to leave
 * out, a fixed pair of informational rows, mapping of a field answer to Pass or Fail, lookup of an
 * enum member's serialized value, and report-specific ordering of forms.
 */
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP
{
    public class CriticalLoadPathReportUtils
    {
        /// <summary>
        /// Section names here are compared after Trim and ToUpper, and a matching section is
        /// dropped from the report. The match is exact, so "COMMENTS:" needs its own entry beside
        /// "COMMENTS".
        /// </summary>
        public static readonly string[] ExceptionList = new string[]
        {
            "PICTURE",
            "TAKE PICTURE",
            "COMMENTS",
            "COMMENTS:",
            "SIGN OFF HERE",
            "SIGNATURE"
        };

        /// <summary>
        /// Appends two text-only rows with an empty value and no pass/fail flag. The list passed in
        /// is changed and the same list is returned.
        /// </summary>
        public static List<CriticalLoadPathReportModelMeasurement> AddInfoMeasurementDefault(List<CriticalLoadPathReportModelMeasurement> clpMeasurementList)
        {
            clpMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "\r\nPerform Ultrasonic Test (UT) to check for excess wall thickness erosion in the main shaft per ASTM A388.", FieldValue = string.Empty, IsPassFail = false });
            clpMeasurementList.Add(new CriticalLoadPathReportModelMeasurement() { FieldName = "\r\nNote: Round bottom pits and erosion are acceptable as long as the defect is less than 1/16” deep.", FieldValue = string.Empty, IsPassFail = false });
            return clpMeasurementList;
        }

        public static string? CheckValue(FormField formField)
        {
            if (formField.DefaultValues != null)
            {
                // The answer's position among the field's default values decides the result.
                // Position 0 maps to Pass and position 1 to Fail. A value that is not found (-1)
                // or sits at position 2 or later returns null, and so does a field with no default
                // values.
                int index = formField.DefaultValues.ToList().IndexOf(formField.Value?.ToString());
                if (index == 0)
                {
                    return "Pass";
                }
                else if (index == 1)
                {
                    return "Fail";
                }
            }
            return null;
        }

        public static string? GetEnumMemberFromCLPType(Type enumType, object enumVal)
        {
            // The member is looked up by the enum value's name. A value with no named member finds
            // nothing, and indexing with [0] then throws. A member without an EnumMember attribute
            // gives null.
            var enumMemberAttributes = enumType.GetMember(enumVal.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault();
            return enumMemberAttributes?.Value;
        }

        public static IForm[] OrderByForm(IForm[] forms, CriticalLoadPathReportType customReportName)
        {
            if (customReportName == CriticalLoadPathReportType.ElevatorsReport)
            {
                // OrderBy keeps the input order among equal keys. Hydraulic and manual elevator
                // forms come first, air operated forms second, and all other forms after them.
                return forms.OrderBy(c => c.Name == "CRITICAL LOAD PATH (CLP) INSPECTION REPORT - HYDRAULIC AND MANUAL ELEVATORS" ? 0 : c.Name == "CRITICAL LOAD PATH (CLP) INSPECTION REPORT - AIR OPERATED ELEVATORS" ? 1 : 3).ToArray();
            }
            else if (customReportName == CriticalLoadPathReportType.SlipsReport)
            {
                return forms.OrderBy(c => c.Name == "CRITICAL LOAD PATH (CLP) INSPECTION - POWER SLIP SYSTEM" ? 0 : 1).ToArray();
            }
            // For other report types the same array is returned unchanged.
            return forms;
        }
    }
}
