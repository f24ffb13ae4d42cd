using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.Jobs
{
    /// <summary>
    /// A job for a customer, made of tasks (stored apart, each naming the job by JobId). A new job
    /// is Pending; it is Started when its first task starts and Completed when closed by a user.
    /// </summary>
    public class MyJob : DomainEntity, IMyJob, IAggregateRoot
    {
        private string _color;
        private string _completedBy;
        private DateTime? _completedDate;
        private IdNameValueObject _customer;
        private string _customerId;
        private string _description;
        private DateTime? _dueBy;
        private bool _hasPendingTasks;
        private bool _isShowingActions;
        private string _name;
        private string _number;
        private DateTime? _startDate;
        private MyJobStatus _status;
        private int _taskCount;
        private MyJobTask[] _tasks;

        internal MyJob() : base()
        {
            Tasks = new MyJobTask[0];
        }

        [Required]
        [StringLength(50)]
        [JsonProperty("color")]
        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }

        [JsonProperty("completedBy")]
        public string CompletedBy
        {
            get { return _completedBy; }
            set { SetProperty(ref _completedBy, value); }
        }

        [JsonProperty("completedDate")]
        public DateTime? CompletedDate
        {
            get { return _completedDate; }
            set { SetProperty(ref _completedDate, value); }
        }

        /// <summary>
        /// Display value of the customer, resolved at read time; only CustomerId is stored, and
        /// picking a customer sets it.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject Customer
        {
            get { return _customer; }
            set { if (SetProperty(ref _customer, value)) CustomerId = value?.Id; }
        }

        [Required]
        [JsonProperty("customerId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public string CustomerId
        {
            get { return _customerId; }
            set { SetProperty(ref _customerId, value); }
        }

        /// <summary>
        /// The customer as the owner that a selective synchronization filters the job's changes by.
        /// </summary>
        [JsonIgnore]
        [SynchronizationMetadata]
        public string OwnerId => CustomerId;

        [StringLength(500)]
        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        [JsonProperty("dueBy")]
        public DateTime? DueBy
        {
            get { return _dueBy; }
            set { SetProperty(ref _dueBy, value); }
        }

        /// <summary>
        /// True when a task of the job is not completed; worked out when the job is read.
        /// </summary>
        [JsonIgnore]
        public bool HasPendingTasks
        {
            get { return _hasPendingTasks; }
            set { SetProperty(ref _hasPendingTasks, value); }
        }

        /// <summary>
        /// Whether the job's row in a list shows its actions; screen state only, so it is neither
        /// stored nor counted as a change to the job.
        /// </summary>
        [JsonIgnore]
        public bool IsShowingActions
        {
            get { return _isShowingActions; }
            set
            {
                _isShowingActions = value;
                OnPropertyChanged();
            }
        }

        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [Required]
        [StringLength(50)]
        [JsonProperty("number")]
        public string Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value); }
        }

        [JsonProperty("startDate")]
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        [Required]
        [JsonProperty("status")]
        public MyJobStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        /// <summary>
        /// How many tasks the job has; worked out when the job is read.
        /// </summary>
        [JsonIgnore]
        public int TaskCount
        {
            get { return _taskCount; }
            set { SetProperty(ref _taskCount, value); }
        }

        /// <summary>
        /// The tasks added to the job while it is being edited; tasks are stored on their own
        /// (each names the job by JobId), so this list is not stored with the job.
        /// </summary>
        [JsonIgnore]
        public MyJobTask[] Tasks
        {
            get { return _tasks; }
            set { SetProperty(ref _tasks, value); }
        }

        /// <summary>
        /// An empty Pending job of the tenant, to be filled in by the user.
        /// </summary>
        public static MyJob CreateNew(string tenantId)
        {
            var job = new MyJob() { Status = MyJobStatus.Pending };
            job.SetTenant(tenantId);
            return job;
        }

        /// <summary>
        /// Copies another job into the given tenant. The id is not copied: the repository gives
        /// one when the job is added.
        /// </summary>
        public static MyJob CreateNew(string tenantId, IMyJob job)
        {
            if (job == null)
            {
                throw new TESSALinkException(nameof(job));
            }

            return CreateNew(tenantId).Update(job);
        }

        /// <summary>
        /// Adds a new empty task for this job and returns it.
        /// </summary>
        public MyJobTask AddTask()
        {
            var task = MyJobTask.CreateNew(TenantId, Id);
            AddTask(task);
            return task;
        }

        /// <summary>
        /// Adds a task to the job's list and counts it; a task not yet completed makes the job
        /// have pending tasks.
        /// </summary>
        public MyJob AddTask(MyJobTask task)
        {
            if (task == null)
            {
                throw new TESSALinkException(nameof(task));
            }

            Tasks = (Tasks ?? new MyJobTask[0]).Append(task).ToArray();
            TaskCount += 1;

            if (task.Status != MyJobTaskStatus.Completed)
            {
                HasPendingTasks = true;
            }

            return this;
        }

        /// <summary>
        /// Closes the job: Completed, by the given user, now (UTC).
        /// </summary>
        public MyJob Complete(string userName)
        {
            CompletedBy = userName;
            CompletedDate = DateTime.UtcNow;
            Status = MyJobStatus.Completed;
            return this;
        }

        /// <summary>
        /// Sets the customer id and its display value together.
        /// </summary>
        public MyJob SetCustomer(string customerId, string customerName)
        {
            CustomerId = customerId;
            Customer = IdNameValueObject.CreateNew(customerId, customerName);
            return this;
        }

        /// <summary>
        /// Takes every field of the given job; the tenant and the id stay as they were.
        /// </summary>
        public MyJob Update(IMyJob job)
        {
            if (job == null)
            {
                throw new TESSALinkException(nameof(job));
            }

            Color = job.Color;
            CompletedBy = job.CompletedBy;
            CompletedDate = job.CompletedDate;
            CustomerId = job.CustomerId;
            Description = job.Description;
            DueBy = job.DueBy;
            Name = job.Name;
            Number = job.Number;
            StartDate = job.StartDate;
            Status = job.Status;
            return this;
        }
    }
}
