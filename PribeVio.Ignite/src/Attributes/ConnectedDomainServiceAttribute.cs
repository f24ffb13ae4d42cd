/*
 * Data-less marker attribute, allowed at most once on a class.
 */
using System;

namespace PribeVio.Ignite.Attributes
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ConnectedDomainServiceAttribute : Attribute
	{
		public ConnectedDomainServiceAttribute()
		{
		}
	}
}
