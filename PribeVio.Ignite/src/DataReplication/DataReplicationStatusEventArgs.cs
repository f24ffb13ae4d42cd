/*
 * Event payload with settable replication progress counts, status text and any error.
 */
namespace PribeVio.Ignite.DataReplication
{
	using System;

	public class DataReplicationStatusEventArgs : EventArgs
	{
		public ulong CompletedDocuments { get; set; }

		public Exception Error { get; set; }

		public string Status { get; set; }

		public ulong TotalDocuments { get; set; }
	}
}
