/*
 * Telemetry contract that tracks named events or exceptions with optional string properties and
 * numeric metrics, plus a parameterless Flush.
 */
namespace PribeVio.Ignite
{
	using System;
	using System.Collections.Generic;

	public interface IInstrumentation
	{
		void Flush();

		void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null);

		void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null);
	}
}
