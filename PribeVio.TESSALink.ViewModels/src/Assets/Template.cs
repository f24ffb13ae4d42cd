/*
 * Plain data holder that pairs a template's id and name with its type.
 */
namespace PribeVio.TESSALink.ViewModels.Assets
{
    public class Template
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public TemplateType Type { get; set; }
    }
}
