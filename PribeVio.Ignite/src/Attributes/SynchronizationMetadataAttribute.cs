/*
 * Data-less marker attribute that may be placed on classes or properties.
 */
using System;

namespace PribeVio.Ignite.Attributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class SynchronizationMetadataAttribute : Attribute
	{
		public SynchronizationMetadataAttribute()
		{
		}
	}
}
