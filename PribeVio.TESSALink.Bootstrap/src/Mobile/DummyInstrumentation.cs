/*
 * Implements IInstrumentation with Flush, TrackEvent and TrackException, and each of them throws
 * NotImplementedException as soon as it is called, without reading its arguments.
 */
using System;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile
{
    public class DummyInstrumentation : IInstrumentation
    {
        public void Flush()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The properties and metrics dictionaries default to null, so callers may pass only the
        /// event name.
        /// </summary>
        public void TrackEvent(string eventName, System.Collections.Generic.IDictionary<string, string> properties = null, System.Collections.Generic.IDictionary<string, double> metrics = null)
        {
            throw new System.NotImplementedException();
        }

        public void TrackException(Exception exception, System.Collections.Generic.IDictionary<string, string> properties = null, System.Collections.Generic.IDictionary<string, double> metrics = null)
        {
            throw new System.NotImplementedException();
        }
    }
}
