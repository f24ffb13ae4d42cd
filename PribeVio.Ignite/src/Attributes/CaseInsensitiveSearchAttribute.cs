/*
 * Data-less marker attribute, allowed at most once on a property.
 */
namespace PribeVio.Ignite.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class CaseInsensitiveSearchAttribute : Attribute
	{
		public CaseInsensitiveSearchAttribute()
		{
		}
	}
}
