namespace PribeVio.TESSALink.Model.Jobs
{
    /// <summary>
    /// A task list/checklist for a given type of asset.  
    /// For example, a set of inspection questions for a fire extinguisher, or a set of PM tasks for a refrigeration unit
    /// </summary>
    public class MyJobTaskForm
    {
        /// <summary>
        /// Holds only the Id; the form's content is looked up elsewhere.
        /// </summary>
        public string FormId { get; set; }
    }
}
