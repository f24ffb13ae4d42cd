namespace PribeVio.TESSALink.Mobile.Views
{
    using System;

    /// <summary>
    /// Maps the object to its value.
    /// </summary>
    /// <typeparam name="T">The type of object.</typeparam>
    public class ObjectNameValueObject<T>
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ObjectNameValueObject{T}"/> class.
        /// </summary>
        /// <param name="object">The object.</param>
        /// <param name="value">The value to bind to the object's ToString method.</param>
        public ObjectNameValueObject(T @object, string value)
        {
            // Value is the text shown for Object, for example an enum value with a readable label.
            Object = @object;
            Value = value;
        }

        /// <summary>
        /// Gets/sets the object.
        /// </summary>
        public T Object { get; set; }

        /// <summary>
        /// Gets/sets the value.
        /// </summary>
        public string Value { get; set; }
    }
}
