namespace PribeVio.Ignite
{
    /// <summary>
    /// A domain object without identity of its own, held inside an entity (address, contact,
    /// attachment, interval ...). Each setter goes through SetProperty, so changes are notified,
    /// tracked and validated like those of the entity.
    /// </summary>
    public abstract class ValueObject : DomainObject
    {
    }
}
