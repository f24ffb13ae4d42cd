/*
 * Declares translation loaded from files held in an assembly. The assembly, the resource file name
 * pattern and the JSON string are all settable, while LocalCulture is read-only.
 */
using System.Reflection;

namespace PribeVio.TESSALink.ViewModels.Services.Translations
{
    public interface ITranslationService
    {
        Assembly AssemblyWithTranslationFiles { get; set; }
        string JsonString { get; set; }
        string LocalCulture { get; }
        string ResourceFileNamePattern { get; set; }

        void LoadDictionary();
        void LoadTranslationFile();
        string Translate(string value);
    }
}
