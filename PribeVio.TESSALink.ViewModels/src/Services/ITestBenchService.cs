/*
 * Declares a test bench service that shows an options form and synchronously starts a bench from a
 * TestBenchModel, returning a DesktopModel.
 */
using PribeVio.TESSALink.ViewModels.Shared;
using PribeVio.TESSALink.ViewModels.Shared.TestBenchModels;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ITestBenchService
    {
        void ShowOptionsForm();
        DesktopModel StartTestBench(TestBenchModel testBenchModel);

    }
}
