/*
 * Import input that carries only the file name.
 */
namespace PribeVio.TESSALink.Model.Import
{
    public interface IImportInputParameters
    {
        string FileName { get; }
    }
}
