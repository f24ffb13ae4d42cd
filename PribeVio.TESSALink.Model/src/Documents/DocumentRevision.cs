using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Documents
{
	/// <summary>
	/// Defines the Document Revision
	/// </summary>
	public class DocumentRevision : ValueObject
    {
		/// <summary>
		/// Id of AssetTemplate
		/// </summary>
		private string[] _assetTemplateIds;	
		[JsonProperty("assetTemplateIds")]
		public string[] AssetTemplateIds
		{
			get => this._assetTemplateIds;
			// Each setter goes through SetProperty, so assigning an equal value may raise no
			// change notification.
			set => this.SetProperty(ref this._assetTemplateIds, value);
		}
		/// <summary>
		/// Path to the file that contains the revision
		/// </summary>
		private Attachment _attachment;	
		[JsonProperty("attachment"), Required]
		public Attachment Attachment
		{
			get => this._attachment;
			set => this.SetProperty(ref this._attachment, value);
		}
		/// <summary>
		/// User that rejected or approved the revision.
		/// </summary>
		private string _completedBy;	
		[JsonProperty("completedBy")]
		public string CompletedBy
		{
			get => this._completedBy;
			set => this.SetProperty(ref this._completedBy, value);
		}
		/// <summary>
		/// Date when the revision was rejected or approved.
		/// </summary>
		private DateTime? _completedDate;	
		[JsonProperty("completedDate")]
		public DateTime ? CompletedDate
		{
			get => this._completedDate;
			set => this.SetProperty(ref this._completedDate, value);
		}
		/// <summary>
		/// User that created the revision.
		/// </summary>
		private string _createdBy;	
		[JsonProperty("createdBy")]
		public string CreatedBy
		{
			get => this._createdBy;
			set => this.SetProperty(ref this._createdBy, value);
		}
		/// <summary>
		/// Date when the revision was created.
		/// </summary>
		private DateTime _createdDate;	
		[JsonProperty("createdDate")]
		public DateTime CreatedDate
		{
			get => this._createdDate;
			set => this.SetProperty(ref this._createdDate, value);
		}
		/// <summary>
		/// Derived and read-only, so it is serialized out but never read back; it reports the date
		/// that belongs to the current status.
		/// </summary>
		[JsonProperty("currentStatusDate")]
		public DateTime CurrentStatusDate
		{
			get
			{
				switch (this.Status)
				{
					case DocumentRevisionStatusType.Draft:
						return this.CreatedDate;
					case DocumentRevisionStatusType.Submitted:
						// Throws when the status is Submitted but SubmittedDate is null, so the
						// date must be set whenever the status moves to Submitted.
						return this.SubmittedDate.Value;
					case DocumentRevisionStatusType.Approved:
					case DocumentRevisionStatusType.Rejected:
						// Approved and Rejected both read CompletedDate, which must be set on
						// either outcome or this getter throws.
						return this.CompletedDate.Value;
					case DocumentRevisionStatusType.Published:
						// Throws when the status is Published and PublishedDate was never set.
						return this.PublishedDate.Value;
					default:
						// Any status not listed falls back to the creation date instead of
						// throwing.
						return this.CreatedDate;
				}
			}
		}
		/// <summary>
		/// Primary Key for the Record
		/// </summary>
		private string _id;	
		[JsonProperty("id"), Key()]
		public string Id
		{
			get => this._id;
			set => this.SetProperty(ref this._id, value);
		}
		/// <summary>
		/// Point of Action notes
		/// </summary>
		private string _notes;	
		/// <summary>
		/// Notes are capped at 250 characters and Number at 50 by validation, not by the setter.
		/// </summary>
		[JsonProperty("notes"), StringLength(250)]
		public string Notes
		{
			get => this._notes;
			set => this.SetProperty(ref this._notes, value);
		}
		/// <summary>
		/// Revision Number
		/// </summary>
		private string _number;	
		[JsonProperty("number"), Required(), StringLength(50)]
		public string Number
		{
			get => this._number;
			set => this.SetProperty(ref this._number, value);
		}
		/// <summary>
		/// User that published the revision
		/// </summary>
		private string _publishedBy;	
		[JsonProperty("publishedBy")]
		public string PublishedBy
		{
			get => this._publishedBy;
			set => this.SetProperty(ref this._publishedBy, value);
		}
		/// <summary>
		/// Date when the revision was published
		/// </summary>
		private DateTime? _publishedDate;	
		[JsonProperty("publishedDate")]
		public DateTime ? PublishedDate
		{
			get => this._publishedDate;
			set => this.SetProperty(ref this._publishedDate, value);
		}
		/// <summary>
		/// Document Revision Status
		/// </summary>
		private DocumentRevisionStatusType _status;	
		[JsonProperty("status"), Required()]
		public DocumentRevisionStatusType Status
		{
			get => this._status;
			set => this.SetProperty(ref this._status, value);
		}
		/// <summary>
		/// User that submitted the revision.
		/// </summary>
		private string _submittedBy;	
		[JsonProperty("submittedBy")]
		public string SubmittedBy
		{
			get => this._submittedBy;
			set => this.SetProperty(ref this._submittedBy, value);
		}
		/// <summary>
		/// Date when the revision was submitted.
		/// </summary>
		private DateTime? _submittedDate;	
		[JsonProperty("submittedDate")]
		public DateTime ? SubmittedDate
		{
			get => this._submittedDate;
			set => this.SetProperty(ref this._submittedDate, value);
		}
	}
}
