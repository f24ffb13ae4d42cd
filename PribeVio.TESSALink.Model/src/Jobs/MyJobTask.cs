using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.Model.Jobs
{
    /// <summary>
    /// Defines a MyJobTask
    /// </summary>
    public class MyJobTask: DomainEntity, IMyJobTask
    {
        #region Private Fields

        /// <summary>
        /// Kept apart from Assets and never derived from it, so it can differ from the real number
        /// of assets; it is also excluded from JSON.
        /// </summary>
        private int _assetCount;
        private MyJobTaskAsset[] _assets;
        private IdNameValueObject[] _assignedTo;
        private string _completedBy;
        private DateTime? _completedOn;
        private string _customerPoNumber;
        private string _description;
        /// <summary>
        /// Like AssetCount, this is set separately and not computed from Forms.
        /// </summary>
        private int _formCount;
        private MyJobTaskForm[] _forms;
        private bool _isShowingActions;
        private string _jobId;
        private IdNameValueObject _location;
        private string _locationId;
        private MyJobTaskType _myTaskType;
        private string _orderNumber;
        private string _ownerId;
        private string _startedBy;
        private DateTime? _startedOn;
        private MyJobTaskStatus _status;
        private string _title;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Returns the number of assets to be inspected
        /// </summary>
        [JsonIgnore]
        public int AssetCount
        {
            get { return _assetCount; }
            set { SetProperty(ref _assetCount, value); }
        }

        /// <summary>
        /// Gets or sets the assets to be inspected
        /// </summary>
        [JsonProperty("assets")]
        public MyJobTaskAsset[] Assets
        {
            // Never returns null: an unset field reads as an empty array, so callers can enumerate
            // without a check, though the backing field itself stays null.
            get { return _assets ?? new MyJobTaskAsset[0]; }
            set { SetProperty(ref _assets, value); }
        }

        /// <summary>
        /// Gets or sets the id and name of the technician who performed the job
        /// </summary>
        [Required]
        [Display(Name = "Assigned To")]
        [JsonProperty("assignedTo")]
        public IdNameValueObject[] AssignedTo
        {
            get { return _assignedTo; }
            set { SetProperty(ref _assignedTo, value); }
        }

        /// <summary>
        /// Gets or sets the username of the technician who completed the task
        /// </summary>
        [JsonProperty("completedBy")]
        public string CompletedBy
        {
            get { return _completedBy; }
            set { SetProperty(ref _completedBy, value); }
        }

        /// <summary>
        /// Gets or sets the date the task was wrapped up
        /// </summary>
        [JsonProperty("completedOn")]
        public DateTime? CompletedOn
        {
            get { return _completedOn; }
            set { SetProperty(ref _completedOn, value); }
        }

        /// <summary>
        /// Gets or sets the customer purchase order
        /// </summary>
        [JsonProperty("customerPoNumber")]
        public string CustomerPoNumber
        {
            get { return _customerPoNumber; }
            set { SetProperty(ref _customerPoNumber, value); }
        }

        /// <summary>
        /// Gets or sets the description of the task
        /// </summary>
        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// Returns the number of forms
        /// </summary>
        [JsonIgnore]
        public int FormCount
        {
            get { return _formCount; }
            set { SetProperty(ref _formCount, value); }
        }

        /// <summary>
        /// Gets or sets the forms to be found in the task
        /// </summary>
        [JsonProperty("forms")]
        public MyJobTaskForm[] Forms
        {
            // Unlike Assets, this can return null, so callers must check before enumerating.
            get { return _forms; }
            set { SetProperty(ref _forms, value); }
        }

        /// <summary>
        /// Returns a bool whether or not the actions associated with the task are being shown
        /// </summary>
        [JsonIgnore]
        public bool IsShowingActions
        {
            get { return _isShowingActions; }
            set { SetProperty(ref _isShowingActions, value); }
        }

        /// <summary>
        /// Gets or sets the Job ID this task is associated with
        /// </summary>
        [Required]
        [Display(Name = "Job")]
        [JsonProperty("jobId")]
        public string JobId
        {
            get { return _jobId; }
            set { SetProperty(ref _jobId, value); }
        }

        /// <summary>
        /// Gets or sets the location at which this task will performed
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject Location
        {
            get { return _location; }
            set
            {
                SetProperty(ref _location, value);
                // Setting a non-null location also overwrites LocationId; setting null leaves
                // LocationId unchanged, so clearing both needs SetLocation(null).
                if (value != null) LocationId = value.Id;
            }
        }

        /// <summary>
        /// Gets or sets the location id at which this task will performed
        /// </summary>
        [JsonProperty("locationId")]
        public string LocationId
        {
            get { return _locationId; }
            set { SetProperty(ref _locationId, value); }
        }

        /// <summary>
        /// Gets or sets the customer order number
        /// </summary>
        [JsonProperty("orderNumber")]
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { SetProperty(ref _orderNumber, value); }
        }
        
        /// <summary>
        /// Gets or sets the job's customer, the owner that a selective synchronization filters the
        /// task's changes by
        /// </summary>
        [JsonProperty("ownerId")]
        [SynchronizationMetadata]
        public string OwnerId
        {
            get { return _ownerId; }
            set { SetProperty(ref _ownerId, value); }
        }

        /// <summary>
        /// Gets or sets the username of the technician who started the task
        /// </summary>
        [JsonProperty("startedBy")]
        public string StartedBy
        {
            get { return _startedBy; }
            set { SetProperty(ref _startedBy, value); }
        }

        /// <summary>
        /// Gets or sets the date the task was started
        /// </summary>
        [JsonProperty("startedOn")]
        public DateTime? StartedOn
        {
            get { return _startedOn; }
            set { SetProperty(ref _startedOn, value); }
        }

        /// <summary>
        /// Gets or sets the status of the task
        /// </summary>
        [Required]
        [Display(Name = "Status")]
        [JsonProperty("status")]
        public MyJobTaskStatus Status
        {
            get {  return _status; }
            set { SetProperty(ref _status, value); }
        }

        /// <summary>
        /// Gets or sets the type of task
        /// </summary>
        [Required]
        [Display(Name = "Task Type")]
        [JsonProperty("taskType")]
        public MyJobTaskType TaskType
        {
            get { return _myTaskType; }
            set { SetProperty(ref _myTaskType, value); }
        }

        /// <summary>
        /// Gets or sets the title of the task
        /// </summary>        
        [Required]
        [Display(Name = "Title")]
        [JsonProperty("title")]
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        #endregion Public Properties


        #region Public Methods

        /// <summary>
        /// Creates an new empty task
        /// </summary>
        /// <param name="tenantId">Tenant Id this task will reside in</param>
        /// <param name="jobId">Job Id this task will reside in</param>
        /// <returns></returns>
        public static MyJobTask CreateNew(string tenantId, string jobId)
        {
            // AssignedTo is null here even though it is marked Required, so a task built this way
            // fails validation until someone is assigned.
            MyJobTask jobTask = new MyJobTask()
            {
                AssignedTo = null,
                TaskType = MyJobTaskType.Asset,
                Title = string.Empty,
                JobId = jobId
            };
            jobTask.SetTenant(tenantId);
            return jobTask;
        }

        /// <summary>
        /// Creates a task based on user and job
        /// </summary>
        /// <param name="tenantId">Tenant Id this task will be a part of</param>
        /// <param name="jobId">Job Id this task will be a part of</param>
        /// <param name="user">User that will be assigned to this task</param>
        /// <returns></returns>
        public static MyJobTask CreateNew(string tenantId, string jobId, IUser user)
        {
            MyJobTask jobTask = new MyJobTask();
            // The display name is first and last name joined by one space, e.g. "Ann" and "Lee"
            // give "Ann Lee"; a null user throws here.
            jobTask.AssignedTo = new[] { IdNameValueObject.CreateNew(user.Id, user.FirstName + " " + user.LastName) };
            jobTask.JobId = jobId;
            jobTask.SetTenant(tenantId);
            return jobTask;
        }

        /// <summary>
        /// Creates a task based on a newJobTask
        /// </summary>
        /// <param name="tenantId">Tenant Id this new task will be a part of</param>
        /// <param name="newJobTask">The newJobTask that provides necessary information</param>
        /// <returns></returns>
        public static MyJobTask CreateNew(string tenantId, IMyJobTask newJobTask)
        {
            // Copies the array references from the source rather than the elements, so both tasks
            // share the same Assets and Forms arrays; Location itself is not copied, only
            // LocationId.
            MyJobTask jobTask = new MyJobTask
            {
                Assets = newJobTask.Assets,
                AssignedTo = newJobTask.AssignedTo,
                CompletedBy = newJobTask.CompletedBy,
                CompletedOn = newJobTask.CompletedOn,
                CustomerPoNumber = newJobTask.CustomerPoNumber,
                Description = newJobTask.Description,
                Forms = newJobTask.Forms,
                LocationId = newJobTask.LocationId,
                OrderNumber = newJobTask.OrderNumber,
                StartedBy = newJobTask.StartedBy,
                StartedOn = newJobTask.StartedOn,
                Status = newJobTask.Status,
                TaskType = newJobTask.TaskType,
                Title = newJobTask.Title,
                JobId = newJobTask.JobId,
            };
            jobTask.SetTenant(tenantId);
            return jobTask;
        }

        /// <summary>
        /// Adds provided list of assets to the end of the list of assets
        /// </summary>
        /// <param name="newAssets">List of assets to add to the list of assets</param>
        public void AddAssets(params IAsset[] newAssets)
        {
            if (newAssets == null) return;
            // Never true, because the Assets getter never returns null.
            if (Assets == null) Assets = new MyJobTaskAsset[0];
            List<MyJobTaskAsset> oldAssets = Assets.ToList();
            // This is a lazy query over oldAssets, so it sees assets added in the loop below;
            // duplicate Ids inside newAssets are therefore added only once.
            IEnumerable<string> assetIds = oldAssets.Select(x => { return x.AssetId; });

            // Existing assets are matched on Id, so an asset already on the task is skipped,
            // keeping its flags and AddedOn.
            foreach (IAsset newAsset in newAssets.Where(x => !assetIds.Contains(x.Id)))
            {
                MyJobTaskAsset myAsset = MyJobTaskAsset.CreateNew(newAsset);
                myAsset.IsPending = true;
                myAsset.AddedOn = DateTime.UtcNow;
                oldAssets.Add(myAsset);
            }

            Assets = oldAssets.ToArray();
        }

        /// <summary>
        /// Adds provided list of assets that were added by barcode to the end of the list of assets
        /// </summary>
        /// <param name="newAssets">List of assets to add to the list of assets</param>
        public void AddAssetsByBarcode(params IAsset[] newAssets)
        {
            if (newAssets == null) return;
            if (Assets == null) Assets = new MyJobTaskAsset[0];
            List<MyJobTaskAsset> oldAssets = Assets.ToList();
            // The same lazy-query rule applies here, so repeated Ids in one call are added only
            // once.
            IEnumerable<string> assetIds = oldAssets.Select(x => { return x.AssetId; });

            foreach (IAsset newAsset in newAssets.Where(x => !assetIds.Contains(x.Id)))
            {
                MyJobTaskAsset myAsset = MyJobTaskAsset.CreateNew(newAsset);
                myAsset.IsAddedByBarcode = true;
                myAsset.IsPending = true;
                myAsset.AddedOn = DateTime.UtcNow;
                oldAssets.Add(myAsset);
            }

            Assets = oldAssets.ToArray();
        }

        /// <summary>
        /// Adds provided list of assets that were added by chip Id to the end of the list of assets
        /// </summary>
        /// <param name="newAssets">List of assets to add to the list of assets</param>
        public void AddAssetsByChipId(params IAsset[] newAssets)
        {
            if (newAssets == null) return;
            if (Assets == null) Assets = new MyJobTaskAsset[0];
            // Unlike the other two Add methods, this query reads the Assets array rather than the
            // list being built, so duplicate Ids within a single call are all added.
            IEnumerable<string> assetIds = Assets.Select(x => { return x.AssetId; });

            List<MyJobTaskAsset> assets = Assets.ToList();
            foreach (IAsset newAsset in newAssets.Where(x => !assetIds.Contains(x.Id)))
            {
                MyJobTaskAsset myAsset = MyJobTaskAsset.CreateNew(newAsset);
                myAsset.IsAddedByChipId = true;
                myAsset.IsPending = true;
                myAsset.AddedOn = DateTime.UtcNow;
                assets.Add(myAsset);
            }

            Assets = assets.ToArray();
        }

        /// <summary>
        /// Marks the task as “Completed”
        /// </summary>
        /// <param name="userName">user which marked this completed</param>
        public void Complete(string userName)
        {
            // Overwrites any earlier completion, and the time is recorded in UTC.
            CompletedBy = userName;
            CompletedOn = DateTime.UtcNow;
            Status = MyJobTaskStatus.Completed;
        }

        /// <summary>
        /// Removes provided job task asset from a collection of assets
        /// </summary>
        /// <param name="jobTaskAsset"></param>
        public void RemoveAsset(MyJobTaskAsset jobTaskAsset)
        {
            if (Assets == null)
            {
                Assets = new MyJobTaskAsset[0];
                return;
            }

            List<MyJobTaskAsset> assets = Assets.ToList();
            // Matching uses the asset's equality as a value object, not only reference identity;
            // if nothing matches, Assets is not reassigned.
            if (assets.Contains(jobTaskAsset))
            {
                assets.Remove(jobTaskAsset);
                Assets = assets.ToArray();
            }
        }

        /// <summary>
        /// Sets the Location associated with this task
        /// </summary>
        /// <param name="location">Location to set</param>
        public MyJobTask SetLocation(ILocation location)
        {
            if (location == null)
            {
                // Both are cleared, because assigning a null Location alone would leave LocationId
                // unchanged.
                LocationId = null;
                Location = null;
                return this;
            }
            LocationId = location.Id;
            Location = IdNameValueObject.CreateNew(location.Id, location.Name);
            return this;
        }

        /// <summary>
        /// Sets the status of the assets on the task based off their Ids. Used in conjunction with a form
        /// </summary>
        /// <param name="currentUser">Currently logged in user</param>
        /// <param name="job">Job this task and asset belongs to</param>
        /// <param name="status">Asset status to set assets to</param>
        /// <param name="myJobTaskFormResult">Result from form count</param>
        /// <param name="assetIds">Asset Ids to set. Just changes their status if already in the list</param>
        /// <returns></returns>
        public bool SetTaskAssetStatus(ICurrentUser currentUser, MyJob job, MyJobTaskAssetStatus status, MyJobTaskFormResult myJobTaskFormResult, params string[] assetIds)
        {
            return SetTaskAssetStatus(currentUser, job, new MyJobTaskAssetStatus[] { status }, myJobTaskFormResult, assetIds);
        }

        /// <summary>
        /// Passes a null form result, which clears any earlier MyJobTaskFormResult on the matched
        /// assets.
        /// </summary>
        public bool SetTaskAssetStatus(ICurrentUser currentUser, MyJob job, MyJobTaskAssetStatus status, params string[] assetIds)
        {
            return SetTaskAssetStatus(currentUser, job, new MyJobTaskAssetStatus[] { status }, null, assetIds);
        }

        /// <summary>
        /// Sets the status of the assets on the task based off their Ids. Used in conjunction with a form
        /// </summary>
        /// <param name="currentUser">Currently logged in user</param>
        /// <param name="job">Job this task and asset belongs to</param>
        /// <param name="status">Asset status to set assets to</param>
        /// <param name="myJobTaskFormResult">Result from form count</param>
        /// <param name="assetIds">Asset Ids to set. Just changes their status if already in the list</param>
        /// <returns></returns>
        public bool SetTaskAssetStatus(ICurrentUser currentUser, MyJob job, MyJobTaskAssetStatus[] status, MyJobTaskFormResult myJobTaskFormResult, params string[] assetIds)
        {
            // Returns before touching the task, so an empty Id list neither starts the task nor
            // changes the job.
            if (assetIds == null || !assetIds.Any()) return false;
            // Ids that are not already on the task are ignored; they are never added here.
            var myTaskAssets = Assets.Where(x => assetIds.Contains(x.AssetId));

            //if Status is Inspected, change all the results added to inspect to false.
            if (myTaskAssets != null && myTaskAssets.Any())
            {
                foreach (MyJobTaskAsset myTaskAsset in myTaskAssets)
                {
                    // AddStatus below also clears IsPending whenever status is non-empty, so this
                    // line matters only when status is empty.
                    if (status.Contains(MyJobTaskAssetStatus.Inspected)) myTaskAsset.IsPending = false;
                    myTaskAsset.MyJobTaskFormResult = myJobTaskFormResult;
                    myTaskAsset.AddStatus(status);
                }
            }

            // Runs even when no Id matched, and it moves a Completed task back to Started.
            Status = MyJobTaskStatus.Started;
            // The first starter is kept, and a null currentUser throws only while StartedBy is
            // still null.
            if (StartedBy == null) StartedBy = currentUser.Name;
            if (!StartedOn.HasValue)
            {
                StartedOn = DateTime.UtcNow;
                // Returns true only when this call is the first start of the task and it moves the
                // job from Pending to Started; the caller uses this to know the job itself has
                // changed.
                if (job.Status == MyJobStatus.Pending)
                {
                    job.Status = MyJobStatus.Started;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the existing JobTask with the passed in JobTask
        /// </summary>
        /// <param name="jobTask">MyJobTask to update from</param>
        /// <returns></returns>
        public MyJobTask Update(IMyJobTask jobTask)
        {
            // Replaces every listed field, including with nulls; Location, AssetCount, FormCount
            // and IsShowingActions keep their current values.
            Assets = jobTask.Assets;
            AssignedTo = jobTask.AssignedTo;
            CompletedBy = jobTask.CompletedBy;
            CompletedOn = jobTask.CompletedOn;
            CustomerPoNumber = jobTask.CustomerPoNumber;
            Description = jobTask.Description;
            Forms = jobTask.Forms;
            LocationId = jobTask.LocationId;
            OrderNumber = jobTask.OrderNumber;
            StartedBy = jobTask.StartedBy;
            StartedOn = jobTask.StartedOn;
            Status = jobTask.Status;
            TaskType = jobTask.TaskType;
            Title = jobTask.Title;
            return this;
        }
        #endregion Public Methods
    }
}
