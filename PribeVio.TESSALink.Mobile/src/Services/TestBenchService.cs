/*
 * Meets ITestBenchService for the mobile app with members that finish at once: each close method
 * returns Task.CompletedTask, ShowOptionsForm returns without acting, and StartTestBench returns
 * null, so callers must handle a null DesktopModel.
 */
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Shared.TestBenchModels;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class TestBenchService : ITestBenchService
    {
        public TestBenchService()
        {

        }


        public event Action<DesktopModel> OnDataReceived;

        public DesktopModel DesktopModel { get; set; }
        public PribeVio.TESSALink.ViewModels.Shared.TestBenchModel TestBenchModel { get; set; }

        public Task CloseClientConnection()
        {
            return Task.CompletedTask;
        }

        public Task CloseConnection()
        {
            return Task.CompletedTask;
        }

        public Task CloseServerConnection()
        {
            return Task.CompletedTask;
        }

        public void ShowOptionsForm()
        {
        }

        public DesktopModel StartTestBench(PribeVio.TESSALink.ViewModels.Shared.TestBenchModel testBenchModel)
        {
            return null;
        }
    }
}
