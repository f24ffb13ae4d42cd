/*
 * Attribute for any target that keeps the field names passed to its params constructor and returns
 * them unchanged from Fields; with no arguments, Fields is an empty array.
 */
using System;

namespace PribeVio.Ignite.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class ImportGroupAttribute : System.Attribute
	{
		private readonly string[] _fields;

		public ImportGroupAttribute(params string[] fields)
		{
			_fields = fields;
		}

		public virtual string[] Fields
		{
			get
			{
				return _fields;
			}
		}
	}

}
