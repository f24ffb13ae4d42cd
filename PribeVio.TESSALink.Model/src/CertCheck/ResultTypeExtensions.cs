/*
 * Maps each ResultType value to a display label, for example NotCertified to "Not Certified".
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.CertCheck
{
	public static class ResultTypeExtensions
	{
		public static string ToDisplayString(this ResultType resultType)
		{

			switch (resultType)
			{
				case ResultType.Unknown:
					return "Unknown";
				case ResultType.Certified:
					return "Certified";
				case ResultType.NotCertified:
					return "Not Certified";
				// Any unlisted value, such as an integer cast to the enum, throws
				// TESSALinkException instead of returning a label.
				default:
					throw new TESSALinkException("Invalid Result Type");
			}
		}
	}
}
