using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkOrders;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// A pallet of iron worked by one user for a work order. Pallets are numbered per user within
    /// the work order. When the pallet is signed off, its items' assets and workflow forms are
    /// brought up to date.
    /// </summary>
    public class Pallet : DomainEntity, IPallet, IAggregateRoot
    {
        private DateTime? _completedDate;
        private PalletItem[] _items;
        private int? _level;
        private int _number;
        private Attachment _signature;
        private DateTime? _startedOn;
        private PalletStatusType _status;
        private string _tenantId;
        private IdNameValueObject _user;
        private string _workOrderId;
        private string _workOrderNumber;

        internal Pallet() : base()
        {
            Items = new PalletItem[0];
        }

        /// <summary>
        /// The pallet as shown to users: work order number and pallet number, e.g. "WO-17-3".
        /// </summary>
        [JsonIgnore]
        public string Code
        {
            get { return $"{WorkOrderNumber}-{Number}"; }
        }

        [JsonProperty("completedDate")]
        public DateTime? CompletedDate
        {
            get { return _completedDate; }
            set { SetProperty(ref _completedDate, value); }
        }

        [JsonProperty("items")]
        public PalletItem[] Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// The service level of the pallet; when null the work order's level applies.
        /// </summary>
        [JsonProperty("level")]
        public int? Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }

        [Required]
        [JsonProperty("number")]
        public int Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value); }
        }

        [JsonProperty("signature")]
        public Attachment Signature
        {
            get { return _signature; }
            set { SetProperty(ref _signature, value); }
        }

        [JsonProperty("startedOn")]
        public DateTime? StartedOn
        {
            get { return _startedOn; }
            set { SetProperty(ref _startedOn, value); }
        }

        [Required]
        [JsonProperty("status")]
        public PalletStatusType Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// The user working the pallet.
        /// </summary>
        [Required]
        [JsonProperty("user")]
        public IdNameValueObject User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }

        [Required]
        [JsonProperty("workOrderId")]
        [ReferencedDomainEntity(typeof(WorkOrder))]
        public string WorkOrderId
        {
            get { return _workOrderId; }
            set { SetProperty(ref _workOrderId, value); }
        }

        [Required]
        [JsonProperty("workOrderNumber")]
        public string WorkOrderNumber
        {
            get { return _workOrderNumber; }
            set { SetProperty(ref _workOrderNumber, value); }
        }

        public static Pallet CreateNew(string tenantId, string workOrderNumber, int number, PalletItem[] palletItems, IdNameValueObject user, string workOrderId, PalletStatusType status, Attachment signature, DateTime? startedOn, DateTime? completedDate, int? level)
        {
            return new Pallet()
            {
                TenantId = tenantId,
                WorkOrderNumber = workOrderNumber,
                Number = number,
                Items = palletItems ?? new PalletItem[0],
                User = user,
                WorkOrderId = workOrderId,
                Status = status,
                Signature = signature,
                StartedOn = startedOn,
                CompletedDate = completedDate,
                Level = level
            };
        }

        /// <summary>
        /// Copies another pallet into the given tenant. The id is given by the repository on add.
        /// </summary>
        public static Pallet CreateNew(string tenantId, IPallet pallet)
        {
            if (pallet == null)
            {
                throw new TESSALinkException(nameof(pallet));
            }

            return CreateNew(tenantId, pallet.WorkOrderNumber, pallet.Number, pallet.Items, pallet.User, pallet.WorkOrderId, pallet.Status, pallet.Signature, pallet.StartedOn, pallet.CompletedDate, pallet.Level);
        }

        public Pallet SetLevel(int? level)
        {
            Level = level;
            return this;
        }

        /// <summary>
        /// Takes items, status, signature, level and times from the given pallet. Work order,
        /// number and user stay as they were.
        /// </summary>
        public Pallet Update(IPallet pallet)
        {
            if (pallet == null)
            {
                throw new TESSALinkException(nameof(pallet));
            }

            Items = pallet.Items ?? new PalletItem[0];
            Status = pallet.Status;
            Signature = pallet.Signature;
            StartedOn = pallet.StartedOn;
            CompletedDate = pallet.CompletedDate;
            return SetLevel(pallet.Level);
        }
    }
}
