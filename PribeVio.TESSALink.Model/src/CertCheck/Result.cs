/*
 * Carries the answer to a certificate lookup for one asset: descriptive asset data, optional
 * images as raw bytes, dates, a message, and a ResultType verdict.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.CertCheck
{
	public class Result : ValueObject
	{
		[JsonProperty("assetCreatorLogo")]
		public byte[] AssetCreatorLogo { get; set; }

		[JsonProperty("assetDescription")]
		public string AssetDescription { get; set; }

		/// <summary>
		/// Both dates are nullable, so a missing expiration or certification date serializes as
		/// null rather than a default date.
		/// </summary>
		[JsonProperty("assetExpirationDate")]
		public DateTime? AssetExpirationDate { get; set; }

		[JsonProperty("assetId")]
		public string AssetId { get; set; }

		[JsonProperty("assetImage")]
		public byte[] AssetImage { get; set; }

		[JsonProperty("assetLocation")]
		public string AssetLocation { get; set; }

		[JsonProperty("assetNumber")]
		public string AssetNumber { get; set; }

		[JsonProperty("canDownloadCertificate")]
		public bool CanDownloadCertificate { get; set; }

		[JsonProperty("certificationDate")]
		public DateTime? CertificationDate { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		/// <summary>
		/// ResultTypeExtensions.ToDisplayString turns this value into text and throws for any value
		/// it does not list.
		/// </summary>
		[JsonProperty("resultType")]
		public ResultType ResultType { get; set; }
	}
}
