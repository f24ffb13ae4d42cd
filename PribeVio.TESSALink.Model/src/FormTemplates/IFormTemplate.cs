/*
 * Read-only form template holding sections, a form type, tags, a report title and a set of pass
 * and fail flags.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    public interface IFormTemplate : IAggregateRoot
    {
        bool AllowPassFormIfAttributeIsOutOfRange { get; }

        bool CreateAssetAttributesIfNotExist { get; }

        bool FailFormIfOneFieldFails { get; }

        Attachment FormDiagram { get; }

        FormTemplateSection[] FormTemplateSections { get; }

        IdNameValueObject FormType { get; }

        string FormTypeId { get; }

        /// <summary>
        /// IsPassFail and the three pass or fail rule flags are separate booleans, and this
        /// interface does not tie them to each other.
        /// </summary>
        bool IsPassFail { get; }

        bool IsTestBenchForm { get; }

        string Name { get; }

        bool PassFormIfAllFieldsPass { get; }

        string ReportTitle { get; }

        /// <summary>
        /// Tags come three ways: id strings, one names string and references.
        /// </summary>
        string[] TagIds { get; }

        string TagNames { get; }

        IdNameValueObject[] Tags { get; }
    }
}
