/*
 * Replication contract that reports progress through OnDataReplicationStatusReported and exposes
 * the same counts, status and error as read-only properties. Replication can start by channels, by
 * document ids, by both, or with no filter, each with an optional X509Certificate2 that defaults
 * to null; StopReplication has no parameters.
 */
namespace PribeVio.Ignite.DataReplication
{
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading.Tasks;

	public delegate void DataReplicationStatusReportedEventHandler(object sender, DataReplicationStatusEventArgs e);

	public interface IDataReplication
	{
		event DataReplicationStatusReportedEventHandler OnDataReplicationStatusReported;

		ulong CompletedDocuments { get; }

		Exception Error { get; }

		string Status { get; }

		ulong TotalDocuments { get; }

		Task StartChannelReplication(string[] channels, X509Certificate2 x509Certificate2 = null);

		Task StartDocumentReplication(string[] documentIds, X509Certificate2 x509Certificate2 = null);

		Task StartReplication(string[] channels, string[] documentIds, X509Certificate2 x509Certificate2 = null);

		Task StartReplication(X509Certificate2 x509Certificate2 = null);

		Task StopReplication();
	}
}
