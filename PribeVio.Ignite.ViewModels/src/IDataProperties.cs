namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// A view model that holds the entity it shows in Data (bindings reach its members as
    /// "Data.Member").
    /// </summary>
    public interface IDataProperties<T>
    {
        T Data { get; set; }
    }
}
