namespace PribeVio.TESSALink.WebApi.Messages.Shared
{
    /// <summary>
    /// Represents an input message for distribute API.
    /// </summary>
    public class DistributeInputMessage
    {
        /// <summary>
        /// Gets or sets the IDs of the branches object being distributed should be in.
        /// </summary>
        public string[] BranchIds { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the object to distribute.
        /// </summary>
        public string[] Ids { get; set; }
    }
}
