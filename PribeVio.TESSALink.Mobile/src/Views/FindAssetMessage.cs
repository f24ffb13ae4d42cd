/*
 * Carries the job, the job task and the search text together as one object; all three are set by
 * the constructor and stay writable through public setters.
 */
using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class FindAssetMessage
    {
        public FindAssetMessage(MyJob job, MyJobTask jobTask, string searchQuery)
        {
           CurrentJob = job;
           CurrentJobTask = jobTask;
           SearchQuery = searchQuery;
        }

        public MyJobTask CurrentJobTask { get; set; }
        public MyJob CurrentJob { get; set; }
        public string SearchQuery { get; set; }
    }
}
