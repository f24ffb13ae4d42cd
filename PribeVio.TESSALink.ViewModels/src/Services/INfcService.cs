/*
 * ReadNfcTag asynchronously returns one string read from an NFC tag.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface INfcService
    {
        Task<string> ReadNfcTag();
    }
}
