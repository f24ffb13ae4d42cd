namespace PribeVio.Ignite
{
    /// <summary>
    /// Domain Objects are small visual/data container objects with business logic encapsulated.
    /// For example, an Address Model that has all the properties of an Address, as well as segmentaion code and logic prefilled.
    /// </summary>
    public abstract class DomainObject : ValidatableBindableObject
    {
        
    }
}
