/*
 * Pairs a branch name with the SynchronizationOperation to run on it; Synchronize takes any number
 * of these as a params array.
 */
using PribeVio.Ignite.Domain;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Synchronization.Client
{
    public class SynchronizationBranchOptions
    {
        public SynchronizationBranchOptions(string branchName, SynchronizationOperation operation)
        {
            BranchName = branchName;
            Operation = operation;
        }

        public string BranchName { get; set; }

        public SynchronizationOperation Operation { get; set; }
    }
}
