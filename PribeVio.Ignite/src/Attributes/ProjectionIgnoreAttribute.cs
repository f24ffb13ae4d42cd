/*
 * Data-less property marker; AllowMultiple defaults to false, so one per property.
 */
using System;

namespace PribeVio.Ignite.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ProjectionIgnoreAttribute : Attribute
	{
		public ProjectionIgnoreAttribute()
		{
		}
	}
}
