using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    /// <summary>
    /// Fields of the form template message, shared by its input and output forms.
    /// </summary>
    public interface IFormTemplateMessage : IMessage
    {
        bool AllowPassFormIfAttributeIsOutOfRange { get; set; }
        bool CreateAssetAttributesIfNotExist { get; set; }
        bool FailFormIfOneFieldFails { get; set; }
        Attachment FormDiagram { get; set; }
        FormTemplateSection[] FormTemplateSections { get; set; }
        IdNameValueObject FormType { get; set; }
        string FormTypeId { get; set; }
        bool IsPassFail { get; set; }
        bool IsTestBenchForm { get; set; }
        string Name { get; set; }
        bool PassFormIfAllFieldsPass { get; set; }
        string ReportTitle { get; set; }
        string[] TagIds { get; set; }
        string TagNames { get; set; }
        IdNameValueObject[] Tags { get; set; }
    }
}
