/*
 * Holds every permission name as a public string constant in one static class with no state and no
 * methods. Most values follow a verb, a colon and a hyphenated resource, such as
 * "update:asset-template", with verbs like add-on, browse, create, read, update, delete, import,
 * export and report. Because each member is const, its literal text is copied into every assembly
 * that uses it at build time. A changed value therefore reaches other assemblies only once they
 * are rebuilt, and data already stored with the old text keeps it.
 */
namespace PribeVio.TESSALink.Model.Permissions
{
    /// <summary>
    /// Being static, the class cannot be created or derived from; being const, each member can
    /// serve as an attribute argument or a switch case label, which a static readonly field could
    /// not.
    /// </summary>
    public static class Permission
    {
        /// <summary>
        /// Values starting with "add-on:" form one family, so a StartsWith("add-on:") test selects
        /// exactly these fifteen and none of the other values.
        /// </summary>
        public const string AddonAlertNotification = "add-on:alert-notification";
        public const string AddonAnalytics = "add-on:analytics";
        /// <summary>
        /// This is the only value in the class with capital letters, so an ordinal comparison
        /// treats it as different from "add-on:api"; callers must supply this exact casing unless
        /// they compare case-insensitively.
        /// </summary>
        public const string AddonAPI = "add-on:API";
        public const string AddonAssetManagement = "add-on:asset-management";
        public const string AddonCertBook = "add-on:cert-book";
        public const string AddonCertMap = "add-on:cert-map";
        public const string AddonCertPlan = "add-on:cert-plan";
        /// <summary>
        /// The member name and the text differ in wording; stored data and comparisons see only the
        /// text "add-on:document-management", never the member name.
        /// </summary>
        public const string AddonDocumentManager = "add-on:document-management";
        public const string AddonEcosystem = "add-on:ecosystem";
        public const string AddonFracLog = "add-on:frac-log";
        public const string AddonHeadOffice = "add-on:head-office";
        /// <summary>
        /// The resource part can hold several hyphen-joined words, as with "hose-sts-timer", so the
        /// colon, not a hyphen, marks where the verb ends.
        /// </summary>
        public const string AddonHoseSTSTimer = "add-on:hose-sts-timer";
        public const string AddonLocationAndStatusManagement = "add-on:location-and-status-management";
        public const string AddonSafety = "add-on:safety";
        public const string AddonTestBench = "add-on:testbench";
        /// <summary>
        /// This value has no colon, so splitting on ':' gives one piece, a prefix test for "admin:"
        /// misses it, and it is a different string from AddonFracLog's "add-on:frac-log".
        /// </summary>
        public const string AdminFracLog = "admin-frac-log";
        /// <summary>
        /// This is the only value in the class whose first segment is "admin:".
        /// </summary>
        public const string Administrator = "admin:pribevio";
        /// <summary>
        /// Single-action verbs such as approve, assign, block, publish, reject, submit and revoke
        /// each pair with one resource; ApproveForm and RejectForm, for example, differ only in the
        /// verb part.
        /// </summary>
        public const string ApproveDocument = "approve:document";
        public const string ApproveForm = "approve:form";
        public const string AssignContact = "assign:contact";
        public const string AssignCustomer = "assign:customer";
        public const string AssignLicense = "assign:license";
        public const string BlockUser = "block:user";
        /// <summary>
        /// Each value is matched as whole text, so under an exact comparison BrowseAsset does not
        /// cover "browse:asset-template", though a plain StartsWith("browse:asset") would match
        /// both.
        /// </summary>
        public const string BrowseAsset = "browse:asset";
        public const string BrowseAssetTemplate = "browse:asset-template";
        public const string BrowseAttachmentLabel = "browse:attachment-label";
        public const string BrowseAttribute = "browse:attribute";
        public const string BrowseCategory = "browse:category";
        public const string BrowseContact = "browse:contact";
        public const string BrowseCustomer = "browse:customer";
        public const string BrowseCustomStatus = "browse:custom-status";
        /// <summary>
        /// Not every resource has every verb: "desktop-app", "mobile-app" and "web-app" appear only
        /// under browse.
        /// </summary>
        public const string BrowseDesktopApp = "browse:desktop-app";
        public const string BrowseDocument = "browse:document";
        public const string BrowseEcoCircle = "browse:eco-circle";
        public const string BrowseForm = "browse:form";
        public const string BrowseFormTemplate = "browse:form-template";
        public const string BrowseFormType = "browse:form-type";
        public const string BrowseLicense = "browse:license";
        public const string BrowseLocation = "browse:location";
        public const string BrowseManufacturer = "browse:manufacturer";
        public const string BrowseMobileApp = "browse:mobile-app";
        /// <summary>
        /// The "my-job" and "my-job-task" resources are separate strings, each with its own browse,
        /// create, read, update and delete value.
        /// </summary>
        public const string BrowseMyJob = "browse:my-job";
        public const string BrowseMyJobTask = "browse:my-job-task";
        public const string BrowsePallet = "browse:pallet";
        public const string BrowseReorder = "browse:reorder";
        public const string BrowseReport = "browse:report";
        public const string BrowseRole = "browse:role";
        public const string BrowseScheduledExport = "browse:scheduled-export";
        public const string BrowseScheduledReport = "browse:scheduled-report";
        public const string BrowseTag = "browse:tag";
        public const string BrowseTenant = "browse:tenant";
        /// <summary>
        /// BrowseTenantPreferences and UpdateTenantPreferences are the only tenant-preferences
        /// values; there is no read or create value for that resource.
        /// </summary>
        public const string BrowseTenantPreferences = "browse:tenant-preferences";
        public const string BrowseTheme = "browse:theme";
        public const string BrowseUser = "browse:user";
        public const string BrowseWebApp = "browse:web-app";
        /// <summary>
        /// The widget values carry a longer resource name, and each "-by-location" variant is its
        /// own string, so holding the plain widget value does not satisfy an exact check for the
        /// by-location one.
        /// </summary>
        public const string BrowseWidgetFailedCLPForms = "browse:widget-failed-clp-forms";
        public const string BrowseWidgetFailedCLPFormsByLocation = "browse:widget-failed-clp-forms-by-location";
        public const string BrowseWidgetFailedDropsForms = "browse:widget-failed-drops-forms";
        public const string BrowseWidgetFailedDropsFormsByLocation = "browse:widget-failed-drops-forms-by-location";
        public const string BrowseWidgetFailedLolerForms = "browse:widget-failed-loler-forms";
        public const string BrowseWidgetFailedLolerFormsByLocation = "browse:widget-failed-loler-forms-by-location";
        public const string BrowseWorkflow = "browse:workflow";
        public const string BrowseWorkflowTemplate = "browse:workflow-template";
        /// <summary>
        /// The verb itself contains a hyphen in "check-in" and "check-out", so verb and resource
        /// must be split at the colon, not at the first hyphen.
        /// </summary>
        public const string CheckInAsset = "check-in:asset";
        public const string CheckOutAsset = "check-out:asset";
        public const string CompleteForm = "complete:form";
        public const string CreateAsset = "create:asset";
        public const string CreateAssetTemplate = "create:asset-template";
        public const string CreateAttachmentLabel = "create:attachment-label";
        public const string CreateAttribute = "create:attribute";
        public const string CreateCategory = "create:category";
        public const string CreateContact = "create:contact";
        public const string CreateCustomer = "create:customer";
        public const string CreateCustomStatus = "create:custom-status";
        public const string CreateDocument = "create:document";
        public const string CreateEcoCircle = "create:eco-circle";
        public const string CreateForm = "create:form";
        public const string CreateFormTemplate = "create:form-template";
        public const string CreateFormType = "create:form-type";
        /// <summary>
        /// Each "global-" value is a separate resource name, so "create:global-category" and
        /// "create:category" never match each other; global values exist for asset templates,
        /// attachment labels, categories, form templates, form types and workflow templates, under
        /// create, update and delete only.
        /// </summary>
        public const string CreateGlobalAssetTemplate = "create:global-asset-template";
        public const string CreateGlobalAttachmentLabel = "create:global-attachment-label";
        public const string CreateGlobalCategory = "create:global-category";
        public const string CreateGlobalFormTemplate = "create:global-form-template";
        public const string CreateGlobalFormType = "create:global-form-type";
        public const string CreateGlobalWorkflowTemplate = "create:global-workflow-template";
        public const string CreateLicense = "create:license";
        public const string CreateLocation = "create:location";
        public const string CreateManufacturer = "create:manufacturer";
        public const string CreateMyJob = "create:my-job";
        public const string CreateMyJobTask = "create:my-job-task";
        public const string CreatePallet = "create:pallet";
        public const string CreateReorder = "create:reorder";
        public const string CreateRole = "create:role";
        public const string CreateScheduledExport = "create:scheduled-export";
        public const string CreateScheduledReport = "create:scheduled-report";
        public const string CreateTag = "create:tag";
        public const string CreateTenant = "create:tenant";
        public const string CreateTheme = "create:theme";
        public const string CreateUser = "create:user";
        public const string CreateWorkflow = "create:workflow";
        public const string CreateWorkflowTemplate = "create:workflow-template";
        /// <summary>
        /// This value has three colons and puts "create" last, so code that reads the first segment
        /// as the verb sees "custom".
        /// </summary>
        public const string CustomWelvoLixWellTraceCreate = "custom:welvolix:well-trace:create";
        public const string DeleteAsset = "delete:asset";
        public const string DeleteAssetTemplate = "delete:asset-template";
        public const string DeleteAttachmentLabel = "delete:attachment-label";
        public const string DeleteAttribute = "delete:attribute";
        public const string DeleteCategory = "delete:category";
        /// <summary>
        /// "delete:completed-form" is a different resource from "delete:form", and the same split
        /// appears in UpdateCompletedForm versus UpdateForm.
        /// </summary>
        public const string DeleteCompletedForm = "delete:completed-form";
        public const string DeleteContact = "delete:contact";
        public const string DeleteCustomer = "delete:customer";
        public const string DeleteCustomStatus = "delete:custom-status";
        public const string DeleteDocument = "delete:document";
        public const string DeleteEcoCircle = "delete:eco-circle";
        public const string DeleteForm = "delete:form";
        public const string DeleteFormTemplate = "delete:form-template";
        public const string DeleteFormType = "delete:form-type";
        public const string DeleteGlobalAssetTemplate = "delete:global-asset-template";
        public const string DeleteGlobalAttachmentLabel = "delete:global-attachment-label";
        public const string DeleteGlobalCategory = "delete:global-category";
        public const string DeleteGlobalFormTemplate = "delete:global-form-template";
        public const string DeleteGlobalFormType = "delete:global-form-type";
        public const string DeleteGlobalWorkflowTemplate = "delete:global-workflow-template";
        /// <summary>
        /// The resource "job" appears in no other value here; the related values all use "my-job".
        /// </summary>
        public const string DeleteJob = "delete:job";
        public const string DeleteLicense = "delete:license";
        public const string DeleteLocation = "delete:location";
        public const string DeleteManufacturer = "delete:manufacturer";
        public const string DeleteMyJob = "delete:my-job";
        public const string DeleteMyJobTask = "delete:my-job-task";
        public const string DeletePallet = "delete:pallet";
        public const string DeleteReorder = "delete:reorder";
        public const string DeleteRole = "delete:role";
        public const string DeleteScheduledExport = "delete:scheduled-export";
        public const string DeleteScheduledReport = "delete:scheduled-report";
        public const string DeleteTag = "delete:tag";
        public const string DeleteTenant = "delete:tenant";
        public const string DeleteTheme = "delete:theme";
        public const string DeleteUser = "delete:user";
        public const string DeleteWorkflow = "delete:workflow";
        public const string DeleteWorkflowTemplate = "delete:workflow-template";
        /// <summary>
        /// The eight "distribute:" values cover templates, attachment labels, categories, form
        /// types, contacts and licenses; there is no distribute value for assets or forms
        /// themselves.
        /// </summary>
        public const string DistributeAssetTemplate = "distribute:asset-template";
        public const string DistributeAttachmentLabel = "distribute:attachment-label";
        public const string DistributeCategory = "distribute:category";
        public const string DistributeContact = "distribute:contact";
        public const string DistributeFormTemplate = "distribute:form-template";
        public const string DistributeFormType = "distribute:form-type";
        public const string DistributeLicense = "distribute:license";
        public const string DistributeWorkflowTemplate = "distribute:workflow-template";
        /// <summary>
        /// This is the only "download:" value and is a separate string from every "report:" value.
        /// </summary>
        public const string DownloadReportTemplate = "download:report-template";
        /// <summary>
        /// ExecuteAdminTask and ExecuteImpersonate share the "execute:" verb and differ only in the
        /// part after the colon.
        /// </summary>
        public const string ExecuteAdminTask = "execute:admin-task";
        public const string ExecuteImpersonate = "execute:impersonate";
        /// <summary>
        /// Export and import values come in matching pairs for asset, asset-attachment,
        /// asset-template, attribute, customer, form, form-template and location; ImportUser has no
        /// export counterpart.
        /// </summary>
        public const string ExportAsset = "export:asset";
        public const string ExportAssetAttachment = "export:asset-attachment";
        public const string ExportAssetTemplate = "export:asset-template";
        public const string ExportAttribute = "export:attribute";
        public const string ExportCustomer = "export:customer";
        public const string ExportForm = "export:form";
        public const string ExportFormTemplate = "export:form-template";
        public const string ExportLocation = "export:location";
        public const string ImportAsset = "import:asset";
        public const string ImportAssetAttachment = "import:asset-attachment";
        public const string ImportAssetTemplate = "import:asset-template";
        public const string ImportAttribute = "import:attribute";
        public const string ImportCustomer = "import:customer";
        public const string ImportForm = "import:form";
        public const string ImportFormTemplate = "import:form-template";
        public const string ImportLocation = "import:location";
        public const string ImportUser = "import:user";
        /// <summary>
        /// These use the verb "mass-action-delete", so they are distinct from DeleteAsset and
        /// DeleteForm, and holding one set gives no match for the other under an exact check.
        /// </summary>
        public const string MassActionDeleteAsset = "mass-action-delete:asset";
        public const string MassActionDeleteForm = "mass-action-delete:form";
        /// <summary>
        /// The resource part is plural, "move:assets" rather than "move:asset", and this is the
        /// only "move:" value.
        /// </summary>
        public const string MoveAssets = "move:assets";
        /// <summary>
        /// Opt-in and opt-out values exist for the same three resources, attribute, manufacturer
        /// and tag, and like check-in their verbs contain a hyphen.
        /// </summary>
        public const string OptInAttribute = "opt-in:attribute";
        public const string OptInManufacturer = "opt-in:manufacturer";
        public const string OptInTag = "opt-in:tag";
        public const string OptOutAttribute = "opt-out:attribute";
        public const string OptOutManufacturer = "opt-out:manufacturer";
        public const string OptOutTag = "opt-out:tag";
        public const string PublishDocument = "publish:document";
        /// <summary>
        /// Read values are separate strings from browse values, so "read:asset" and "browse:asset"
        /// do not imply each other in an exact comparison; pallet, for example, has a browse value
        /// but no read value.
        /// </summary>
        public const string ReadAsset = "read:asset";
        public const string ReadAssetTemplate = "read:asset-template";
        public const string ReadAttachmentLabel = "read:attachment-label";
        public const string ReadAttribute = "read:attribute";
        public const string ReadCategory = "read:category";
        public const string ReadContact = "read:contact";
        public const string ReadCustomer = "read:customer";
        public const string ReadCustomStatus = "read:custom-status";
        public const string ReadDocument = "read:document";
        public const string ReadEcoCircle = "read:eco-circle";
        public const string ReadForm = "read:form";
        public const string ReadFormTemplate = "read:form-template";
        public const string ReadFormType = "read:form-type";
        public const string ReadLicense = "read:license";
        public const string ReadLocation = "read:location";
        public const string ReadManufacturer = "read:manufacturer";
        public const string ReadMyJob = "read:my-job";
        public const string ReadMyJobTask = "read:my-job-task";
        public const string ReadReorder = "read:reorder";
        public const string ReadRole = "read:role";
        public const string ReadScheduledExport = "read:scheduled-export";
        public const string ReadScheduledReport = "read:scheduled-report";
        public const string ReadTag = "read:tag";
        public const string ReadTenant = "read:tenant";
        public const string ReadTheme = "read:theme";
        public const string ReadUser = "read:user";
        public const string ReadWorkflow = "read:workflow";
        public const string ReadWorkflowTemplate = "read:workflow-template";
        public const string RejectDocument = "reject:document";
        public const string RejectForm = "reject:form";
        /// <summary>
        /// Each "report:" value names one report; the critical-load-path items use hyphenated text
        /// such as "report:crown-block", while CriticalLoadPathReportType serializes the same items
        /// in camelCase such as "crownBlock", so one text cannot stand in for the other.
        /// </summary>
        public const string ReportActivity = "report:activity";
        public const string ReportAFPPressureTest = "report:afp-pressure-test";
        public const string ReportAssetCheckOutInHistory = "report:asset-check-out-in-history";
        public const string ReportMiriNorCompletedOps = "report:mirinor-completed-ops";
        public const string ReportCompletedOpsFormsDetails = "report:completed-ops-forms-details";
        public const string ReportValbetorIronCertification = "report:valbetor-iron-certification";
        public const string ReportCriticalLoadPath = "report:critical-load-path";
        public const string ReportCrownBlock = "report:crown-block";
        public const string ReportDeadlineAnchorAuxiliary = "report:deadline-anchor-auxiliary";
        public const string ReportDeadlineAnchorMain = "report:deadline-anchor-main";
        public const string ReportDNVCertification = "report:dnv-certification";
        public const string ReportDrops = "report:drops";
        public const string ReportDuplicatedAssetNumbers = "report:duplicated-asset-numbers";
        public const string ReportDyePenetrantInspection = "report:dye-penetrant-inspection";
        public const string ReportElevators = "report:elevators";
        public const string ReportHR = "report:hr";
        public const string ReportIronCertification = "report:iron-certification";
        public const string ReportKNCNLolerExamination = "report:kncn-loler-examination";
        public const string ReportLiftingRigging = "report:lifting-rigging";
        public const string ReportLoler = "report:loler";
        public const string ReportLOSCrewPickup = "report:los-crew-pickup";
        public const string ReportLOSFailedIron = "report:los-failed-iron";
        public const string ReportLOSInventoryProgress = "report:los-inventory-progress";
        public const string ReportMagneticParticleInspection = "report:magnetic-particle-inspection";
        public const string ReportMultiColumnCert = "report:multi-column-cert";
        public const string ReportMyJobSymmary = "report:my-job-summary";
        public const string ReportPCParentChildExamination = "report:pc-parent-child-examination";
        public const string ReportMirivikPressureTest = "report:mirivik-pressure-test";
        public const string ReportPowerRotatingHookAdapters = "report:power-rotating-hook-adapters";
        public const string ReportRedToGreen = "report:red-to-green";
        public const string ReportRotaryTable = "report:rotary-table";
        public const string ReportSlips = "report:slips";
        public const string ReportSummarized = "report:summarized";
        public const string ReportTopDrive = "report:top-drive";
        public const string ReportTravelingBlockAuxiliary = "report:traveling-block-auxiliary";
        public const string ReportTravelingBlockMain = "report:traveling-block-main";
        public const string ReportWallThicknessSurvey = "report:wall-thickness-survey";
        public const string ReportWOValveSurvey = "report:wo-valve-survey";
        public const string RevokeLicense = "revoke:license";
        public const string SubmitDocument = "submit:document";
        /// <summary>
        /// Unassign values exist only for contact and customer, matching AssignContact and
        /// AssignCustomer; AssignLicense has no unassign value, and the license list has
        /// RevokeLicense instead.
        /// </summary>
        public const string UnassignContact = "unassign:contact";
        public const string UnassignCustomer = "unassign:customer";
        /// <summary>
        /// UpdateAsset names the resource "asset"; the field-specific values that follow, such as
        /// "update:asset-location" and "update:asset-status", are separate strings, so an exact
        /// check for one does not accept another.
        /// </summary>
        public const string UpdateAsset = "update:asset";
        public const string UpdateAssetDateOfManufacture = "update:asset-date-of-manufacture";
        public const string UpdateAssetExpirationDate = "update:asset-expiration-date";
        public const string UpdateAssetInServiceDate = "update:asset-in-service-date";
        public const string UpdateAssetLocation = "update:asset-location";
        public const string UpdateAssetMinMax = "update:asset-min-max";
        public const string UpdateAssetRFIDRecycle = "update:asset-rfid-recycle";
        public const string UpdateAssetStatus = "update:asset-status";
        public const string UpdateAssetTemplate = "update:asset-template";
        /// <summary>
        /// Min-max appears both for single assets and for asset templates, as two distinct values.
        /// </summary>
        public const string UpdateAssetTemplateMinMax = "update:asset-template-min-max";
        public const string UpdateAttachmentLabel = "update:attachment-label";
        public const string UpdateAttribute = "update:attribute";
        public const string UpdateCategory = "update:category";
        public const string UpdateCompletedForm = "update:completed-form";
        public const string UpdateContact = "update:contact";
        public const string UpdateCustomer = "update:customer";
        public const string UpdateCustomStatus = "update:custom-status";
        public const string UpdateDocument = "update:document";
        public const string UpdateEcoCircle = "update:eco-circle";
        public const string UpdateForm = "update:form";
        public const string UpdateFormTemplate = "update:form-template";
        public const string UpdateFormType = "update:form-type";
        public const string UpdateGlobalAssetTemplate = "update:global-asset-template";
        public const string UpdateGlobalAttachmentLabel = "update:global-attachment-label";
        public const string UpdateGlobalCategory = "update:global-category";
        public const string UpdateGlobalFormTemplate = "update:global-form-template";
        public const string UpdateGlobalFormType = "update:global-form-type";
        public const string UpdateGlobalWorkflowTemplate = "update:global-workflow-template";
        public const string UpdateLicense = "update:license";
        public const string UpdateLocation = "update:location";
        public const string UpdateManufacturer = "update:manufacturer";
        public const string UpdateMyJob = "update:my-job";
        public const string UpdateMyJobTask = "update:my-job-task";
        public const string UpdatePallet = "update:pallet";
        public const string updateReorder = "update:reorder";
        public const string UpdateRole = "update:role";
        public const string UpdateScheduledExport = "update:scheduled-export";
        public const string UpdateScheduledReport = "update:scheduled-report";
        public const string UpdateTag = "update:tag";
        public const string UpdateTenant = "update:tenant";
        public const string UpdateTenantPreferences = "update:tenant-preferences";
        public const string UpdateTheme = "update:theme";
        public const string UpdateUser = "update:user";
        public const string UpdateWorkflow = "update:workflow";
        public const string UpdateWorkflowTemplate = "update:workflow-template";
    }
}
