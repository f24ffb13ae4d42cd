/*
 * Maps each UrgencyTypes value to a display label such as "Medium".
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.CertCheck
{
	public static class UrgencyTypeExtensions
	{
		public static string ToDisplayString(this UrgencyTypes urgencyTypes)
		{			
			switch (urgencyTypes)
			{
				case UrgencyTypes.Low:
					return "Low";
				case UrgencyTypes.Medium:
					return "Medium";
				case UrgencyTypes.High:
					return "High";
				// Any other value, including an out-of-range cast, throws TESSALinkException
				// rather than falling back to a label.
				default:
					throw new TESSALinkException("Invalid Urgency Type");
			}
		}
	}
}
