/*
 * Property attribute, at most once per property, that stores the Type given to its constructor as
 * read-only ReferencedType.
 */
using System;

namespace PribeVio.Ignite.Attributes
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class ReferencedDomainEntityAttribute : Attribute
	{
		public ReferencedDomainEntityAttribute(Type referencedType)
		{
			this.ReferencedType = referencedType;
		}

		public Type ReferencedType { get; }
	}
}
