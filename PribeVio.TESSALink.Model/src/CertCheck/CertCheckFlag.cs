/*
 * Holds one report flagged against an asset: who reported it, when, where, how urgent, and an
 * optional picture, all serialized under camel-case JSON names. The static factory fills every
 * field except Picture and stamps the creation time itself. The type is marked NotSynchronizable.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.CertCheck
{
	[NotSynchronizable]
	public class CertCheckFlag : DomainEntity, ICertCheckFlag, IAggregateRoot
	{
		[JsonProperty("assetId")]
		public string AssetId { get; set; }

		[JsonProperty("comments")]
		public string Comments { get; set; }
		
		[JsonProperty("emailAddress")]
		public string EmailAddress { get; set; }

		[JsonProperty("flaggedOn")]
		public DateTime FlaggedOn { get; set; }

		[JsonProperty("latitude")]
		public double? Latitude { get; set; }

		[JsonProperty("longitude")]
		public double? Longitude { get; set; }

		[JsonProperty("phoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("picture")]
		public Attachment Picture { get; set; }

		[JsonProperty("tenantId")]
		public string TenantId { get; set; }

		[JsonProperty("urgency")]
		public UrgencyTypes Urgency { get; set; }

		/// <summary>
		/// FlaggedOn is always set to the current UTC time, so callers cannot backdate a flag.
		/// Picture is not set here and stays null until assigned. No argument is validated, so null
		/// ids or coordinates pass straight through.
		/// </summary>
		public static CertCheckFlag CreateNew(string assetId, 
			double? latitude,
			double? longitude, 
			string emailAddress, 
			string phoneNumber, 
			string comments, 
			UrgencyTypes urgencyType, 
			string tenantId)
		{
			return new CertCheckFlag
			{				
				AssetId = assetId,
				FlaggedOn = DateTime.UtcNow,
				Latitude = latitude,
				Longitude = longitude,
				EmailAddress = emailAddress,
				PhoneNumber = phoneNumber,
				Comments = comments,
				TenantId = tenantId,
				Urgency = urgencyType
			};
		}
	}
}
