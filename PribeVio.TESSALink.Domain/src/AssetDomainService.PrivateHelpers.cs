/*
 * Private helpers for the asset service. They turn search criteria into query text with
 * backtick-quoted paths and escaped literals, copy an asset's files into another tenant, step
 * schedule dates back by an interval, send timing metrics and build the per-tenant projection
 * queries. InternalBuildProjectQueries gathers branch tenant ids and eco-circle ids into In
 * criteria and wraps each set in a query. The string builders and escape helpers only produce text
 * fragments. CopyAttachments drives CopyAttachment for the image, the diagram and each listed
 * attachment in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.EcoCircles;

namespace PribeVio.TESSALink.Domain {
    public partial class AssetDomainService:DomainService<Asset, AssetProjection>, IAssetDomainService {
        #region Methods

        /// <summary>
        /// Writes one predicate per criteria item, with each later item's Condition deciding the
        /// AND or OR placed before it; the first item's Condition is never written. With alias a
        /// and property form.order the column becomes a.`form`.`order`. An empty array returns an
        /// empty string.
        /// </summary>
        private string BuildStringSearchCriteria(SearchCriteriaItem<AssetProjection>[] searchCriteriaItems, string alias = null) {
            var sql = "";
            // A dot is added only when it is missing, so a and a. both give the prefix a.
            if(!String.IsNullOrEmpty(alias)&&!alias.EndsWith(".")) {
                alias = alias + ".";
            }
            // These are compared with the whole built column text, alias prefix included, so TRIM
            // is applied only when that text equals one of them exactly.
            var trimmedProps = new[] { "`form`.`order`", "`form`.`custPO`" };

            foreach(var searchCriteriaItem in searchCriteriaItems) {
                var value1 = "";
                var value2 = "";
                var operatorSql = "";
                // Any condition other than And or Or is treated as AND.
                switch(searchCriteriaItem.Condition) {
                    case SearchCriteriaCondition.And:
                        operatorSql = "AND";
                        break;
                    case SearchCriteriaCondition.Or:
                        operatorSql = "OR";
                        break;
                    default:
                        operatorSql = "AND";
                        break;
                }

                // Strings and dates are escaped, quoted and lowercased. A DateTime therefore goes
                // through ToString before quoting, and Between re-parses it below.
                if(searchCriteriaItem.PropertyType==typeof(string)||searchCriteriaItem.PropertyType==typeof(DateTime)) {
                    if(searchCriteriaItem.Value1!=null) {
                        value1 = ("'"+EscapeSqlLiteral(searchCriteriaItem.Value1)+"'").ToLower();
                    }
                    if(searchCriteriaItem.Value2!=null) {
                        value2 = ($"'{EscapeSqlLiteral(searchCriteriaItem.Value2)}'").ToLower();
                    }
                }
                else if(searchCriteriaItem.PropertyType==typeof(string[])) {
                    // A string array becomes a comma-separated list of quoted, escaped items that
                    // are not lowercased, and null items become ''. Value2 stays empty.
                    if(searchCriteriaItem.Value1!=null) {
                        value1 = String.Join(", ", (searchCriteriaItem.Value1 as string[]).Select(v => "'"+EscapeSqlLiteral(v ?? "")+"'"));
                    }
                }
                else {
                    // Other types are quoted and lowercased too, so numbers compare as quoted
                    // text. Unlike the branches above, a missing value stays null rather than
                    // empty.
                    value1 = searchCriteriaItem.Value1!=null ? $"'{EscapeSqlLiteral(searchCriteriaItem.Value1)}'".ToLower() : null;
                    value2 = searchCriteriaItem.Value2!=null ? $"'{EscapeSqlLiteral(searchCriteriaItem.Value2)}'".ToLower() : null;
                }
                // The separator and the operator go in only after an earlier predicate exists, so
                // the text never starts with a connective.
                if(!String.IsNullOrEmpty(sql)) {
                    sql = sql+" "+Environment.NewLine+" "+operatorSql+" ";
                }
                // Backticks in the name are doubled first, and then every dot splits the path into
                // separately quoted segments.
                var alternateColumns = alias+"`"+EscapeSqlIdentifier(searchCriteriaItem.PropertyName).Replace(".", "`.`")+"`";
                switch(searchCriteriaItem.Operation) {
                    case SearchCriteriaOperation.Between:
                        // Quotes are stripped so the value can be parsed. A parsed start is set to
                        // midnight and a parsed end to 23:59:59 of its day, both written with a
                        // literal Z. Text that does not parse is used as it came in.
                        if(DateTime.TryParse(value1?.Replace("'", ""), out var startDate)) {
                            value1 = String.Format("'{0:yyyy-MM-ddT00:00:00Z}'", startDate);
                        }
                        if(DateTime.TryParse(value2?.Replace("'", ""), out var endDate)) {
                            value2 = String.Format("'{0:yyyy-MM-ddT23:59:59Z}'", endDate);
                        }
                        if(!String.IsNullOrEmpty(value1)&&!String.IsNullOrEmpty(value2)) {
                            sql = $@"{sql}({alternateColumns} >= {value1} AND {alternateColumns} <= {value2})";
                        }
                        if(!String.IsNullOrEmpty(value1)&&String.IsNullOrEmpty(value2)) {
                            sql = $@"{sql}{alternateColumns} >= {value1}";
                        }
                        // Only the case with no start and a given end reaches the <= predicate
                        // below. Every other case moves on to the next item here.
                        if(!String.IsNullOrEmpty(value1)||String.IsNullOrEmpty(value2)) {
                            continue;
                        }
                        sql = $@"{sql}{alternateColumns} <= {value2}";
                        break;
                    case SearchCriteriaOperation.Contains:
                        // Single quotes are stripped from the quoted value, so the pattern uses
                        // the bare lowercased text: the value AB gives LIKE '%ab%'.
                        if(trimmedProps.Contains(alternateColumns)) {
                            sql = $@"{sql}LOWER(TRIM({alternateColumns})) LIKE '%{value1.Replace("'", "")}%'";
                        }
                        else {
                            sql = $@"{sql}LOWER({alternateColumns}) LIKE '%{value1.Replace("'", "")}%'";
                        }
                        break;
                    case SearchCriteriaOperation.EndsWith:
                        // EndsWith has no TRIM variant, so it uses LOWER only, even for the
                        // columns listed in trimmedProps.
                        sql = $@"{sql}LOWER({alternateColumns}) LIKE '%{value1.Replace("'", "")}'";
                        break;
                    case SearchCriteriaOperation.Equal:
                        // The lowercased column is compared with the quoted, lowercased value,
                        // which makes the match case-insensitive.
                        if(trimmedProps.Contains(alternateColumns)) {
                            sql = $@"{sql}LOWER(TRIM({alternateColumns})) = {value1}";
                        }
                        else {
                            sql = $@"{sql}LOWER({alternateColumns}) = {value1}";
                        }
                        break;
                    // Ordering comparisons use the raw column without LOWER, compared against the
                    // quoted value built above.
                    case SearchCriteriaOperation.GreaterThan:
                        sql = $@"{sql}{alternateColumns} > {value1}";
                        break;
                    case SearchCriteriaOperation.GreaterThanOrEqual:
                        sql = $@"{sql}{alternateColumns} >= {value1}";
                        break;
                    case SearchCriteriaOperation.LessThan:
                        sql = $@"{sql}{alternateColumns} < {value1}";
                        break;
                    case SearchCriteriaOperation.LessThanOrEqual:
                        sql = $@"{sql}{alternateColumns} <= {value1}";
                        break;
                    case SearchCriteriaOperation.NotEqual:
                        // Both sides are lowercased, so values that differ only in case count as
                        // equal and are excluded.
                        sql = $@"{sql}LOWER({alternateColumns}) <> {value1}";
                        break;
                    case SearchCriteriaOperation.StartsWith:
                        if(trimmedProps.Contains(alternateColumns)) {
                            sql = $@"{sql}LOWER(TRIM({alternateColumns})) LIKE '{value1.Replace("'", "")}%'";
                        }
                        else {
                            sql = $@"{sql}LOWER({alternateColumns}) LIKE '{value1.Replace("'", "")}%'";
                        }
                        break;
                    case SearchCriteriaOperation.In:
                        // A value starting with '[ is taken as a JSON array. Each element is
                        // uppercased, quoted and escaped before being passed to ARRAY_INTERSECT,
                        // so '["x"]' becomes ['X']. Any other value is matched element by element
                        // against the lowercased array items.
                        if(value1.StartsWith("'[")) {
                            // ArrayLiteral parses the original Value1 rather than the quoted,
                            // lowercased text.
                            sql = $@"{sql}ARRAY_LENGTH(ARRAY_INTERSECT({alternateColumns}, {ArrayLiteral(searchCriteriaItem.Value1)})) > 0";
                        }
                        else {
                            sql = $@"{sql}ANY v IN {alternateColumns} SATISFIES LOWER(v) = {value1} END";
                        }
                        break;
                    case SearchCriteriaOperation.NotIn:
                        // This mirrors In: a JSON array value passes when none of its elements is
                        // shared, and any other value passes when no element equals it.
                        if(value1.StartsWith("'[")) {
                            sql = $@"{sql}ARRAY_LENGTH(ARRAY_INTERSECT({alternateColumns}, {ArrayLiteral(searchCriteriaItem.Value1)})) = 0";
                        }
                        else {
                            sql = $@"{sql}NOT (ANY v IN {alternateColumns} SATISFIES LOWER(v) = {value1} END)";
                        }
                        break;
                    // The emptiness and null checks ignore Value1 and Value2 and use the column as
                    // built, without LOWER or TRIM.
                    case SearchCriteriaOperation.IsEmpty:
                        sql = $@"{sql}{alternateColumns} = ''";
                        break;
                    case SearchCriteriaOperation.IsNotEmpty:
                        sql = $@"{sql}{alternateColumns} <> ''";
                        break;
                    case SearchCriteriaOperation.IsNotNull:
                        sql = $@"{sql}{alternateColumns} IS NOT NULL";
                        break;
                    case SearchCriteriaOperation.IsNotNullNorWhiteSpace:
                        sql = $@"{sql}({alternateColumns} IS NOT NULL AND {alternateColumns} <> '')";
                        break;
                    case SearchCriteriaOperation.IsNull:
                        sql = $@"{sql}{alternateColumns} IS NULL";
                        break;
                    case SearchCriteriaOperation.IsNullOrWhiteSpace:
                        sql = $@"{sql}({alternateColumns} IS NULL OR {alternateColumns} = '')";
                        break;
                }
            }
            return sql;
        }
        /// <summary>
        /// Lists alias.`name` for each public property of entityType that carries a JsonProperty
        /// attribute, using the attribute's PropertyName, one per line. Alias a with PropertyName
        /// tenantId gives a.`tenantId`. Properties without the attribute are left out, and a type
        /// with none of them gives an empty string. Unlike the search builder, no dot is added to
        /// the alias and no splitting or escaping is done.
        /// </summary>
        private string BuildStringSelectStatement(string alias, Type entityType) {
            var sql = "";
            var entityProperties = entityType.GetProperties();
            foreach(var propertyInfo in entityProperties) {
                var jsonPropertyAttribute=propertyInfo.GetCustomAttributes(typeof(Newtonsoft.Json.JsonPropertyAttribute), false).FirstOrDefault() as Newtonsoft.Json.JsonPropertyAttribute;
                if(jsonPropertyAttribute!=null) {
                    sql = sql+alias+".`"+jsonPropertyAttribute.PropertyName+"`,"+Environment.NewLine;
                }
            }
            if(!String.IsNullOrEmpty(sql)) {
                // Cutting from the last comma also drops the newline that follows it.
                sql = sql.Remove(sql.LastIndexOf(","));
            }
            return sql;
        }
        /// <summary>
        /// Returns null when the source tenant has no file under the attachment's internal name. A
        /// null attachment, or one with no internal name, comes back unchanged. Otherwise a new
        /// Attachment copies the listed fields and keeps the original TenantId. Only an attachment
        /// without a revision number has its file copied to targetTenantId under documentId and
        /// takes the name CopyFile returns. One with a revision number keeps the source internal
        /// name.
        /// </summary>
        private async Task<Attachment> CopyAttachment(string sourceTenantId, string targetTenantId, string documentId, Attachment attachment) {
            if(attachment!=null&&attachment.InternalName!=null) {
                if(!await _fileDomainService.Exists(sourceTenantId, attachment.InternalName)) {
                    return null;
                }
                var newAttachment = new Attachment {
                    AttachmentLabelId = attachment.AttachmentLabelId, 
                    ContentType = attachment.ContentType, 
                    Description = attachment.Description, 
                    EffectiveDate = attachment.EffectiveDate, 
                    InternalName = attachment.InternalName, 
                    Name = attachment.Name, 
                    RevisionNumber = attachment.RevisionNumber, 
                    TenantId = attachment.TenantId
                };
                if(String.IsNullOrEmpty(newAttachment.RevisionNumber)) {
                    newAttachment.InternalName = await _fileDomainService.CopyFile(sourceTenantId, targetTenantId, documentId, newAttachment.InternalName);
                }
                return newAttachment;
            }
            return attachment;
        }
        /// <summary>
        /// The target tenant is read from asset.TenantId and the document id from asset.Id. Each
        /// file is awaited one at a time, in order. Image and diagram are set to whatever
        /// CopyAttachment returns, null included. Null entries in the list are filtered out, so
        /// three attachments with one missing source file leave two.
        /// </summary>
        private async Task<Asset> CopyAttachments(string sourceTenantId, Asset asset) {
            var img = await CopyAttachment(sourceTenantId, asset.TenantId, asset.Id, asset.Image);
            asset.SetImage(img);
            var diagram = await CopyAttachment(sourceTenantId, asset.TenantId, asset.Id, asset.Diagram);
            asset.SetDiagram(diagram);
            if(asset.Attachments!=null&&asset.Attachments.Any()) {
                var newAttachments = new Attachment[asset.Attachments.Length];
                for(var i = 0; i<asset.Attachments.Length; i++) {
                    newAttachments[i] = await CopyAttachment(sourceTenantId, asset.TenantId, asset.Id, asset.Attachments[i]);
                }
                return asset.SetAttachments(newAttachments.Where(n => n!=null).ToArray());
            }
            return asset;
        }
        private static string EscapeSqlLiteral(object value) {
            // Backslashes and single quotes are doubled, so a'b becomes a''b and a\b becomes a\\b.
            // ToString throws on null, so callers check for null before calling.
            return value.ToString().Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// A JSON array value as an array of quoted, escaped, uppercased string literals.
        /// </summary>
        private static string ArrayLiteral(object value) {
            // JArray.Parse throws when the text is not a JSON array.
            return "["+String.Join(", ", Newtonsoft.Json.Linq.JArray.Parse(value.ToString()).Select(v => "'"+EscapeSqlLiteral(v).ToUpper()+"'"))+"]";
        }
        private static string EscapeSqlIdentifier(string name) {
            // A null name becomes empty. Doubling a backtick keeps it from closing the quoted
            // segment it sits in.
            return (name ?? "").Replace("`", "``");
        }
        /// <summary>
        /// Steps back one frequency interval from midnight of the due date: 2 weeks moves back 14
        /// days and 3 months moves back three calendar months. AddMonths clamps to the end of the
        /// month, so one month back from the 31st lands on the last day of a shorter month. A
        /// missing Frequency, Unit or Type, or an unlisted type, returns the due date's midnight.
        /// </summary>
        private DateTime GetDueStartCicle(DateTime dueDate, AssetSchedule schedule) {
            var date = dueDate.Date;
            if(schedule.Frequency!=null&&schedule.Frequency.Unit!=null&&schedule.Frequency.Type!=null) {
                switch(schedule.Frequency.Type) {
                    case IntervalType.Day:
                        date = date.AddDays((double)schedule.Frequency.Unit.Value*-1);
                        break;
                    case IntervalType.Month:
                        date = date.AddMonths(schedule.Frequency.Unit.Value*-1);
                        break;
                    case IntervalType.Week:
                        date = date.AddDays((double)schedule.Frequency.Unit.Value*7*-1);
                        break;
                    case IntervalType.Year:
                        date = date.AddYears(schedule.Frequency.Unit.Value*-1);
                        break;
                }
            }
            return date;
        }
        /// <summary>
        /// Moves the attachment to the asset's tenant and, when the label belongs to a tenant,
        /// points AttachmentLabelId at the label of the same name in the asset's tenant. If no such
        /// label exists there, it is first distributed from tenantId and then looked up by name, so
        /// that lookup depends on Distribute having created it. A label with an empty TenantId
        /// keeps its id. The attachment is changed in place, and when several labels share the name
        /// the first one returned is used.
        /// </summary>
        private async Task GetOrDistributeAttachmentLabel(string tenantId, Asset asset, Attachment attachment) {
            attachment.TenantId = asset.TenantId;
            var attachmentLabel = await _attachmentLabelDomainService.GetById(tenantId, attachment.AttachmentLabelId);
            if(!String.IsNullOrEmpty(((AttachmentLabel)attachmentLabel).TenantId)) {
                if(await _attachmentLabelDomainService.Exists(asset.TenantId, n => n.Name==attachmentLabel.Name)) {
                    var labels = await _attachmentLabelDomainService.GetByName(asset.TenantId, attachmentLabel.Name);
                    attachment.AttachmentLabelId = ((DomainEntity)labels.FirstOrDefault()).Id;
                }
                else {
                    await _attachmentLabelDomainService.Distribute(tenantId, new[] { asset.TenantId }, new[] { attachment.AttachmentLabelId });
                    var l=(await _attachmentLabelDomainService.GetByName(asset.TenantId, attachmentLabel.Name)).FirstOrDefault();
                    attachment.AttachmentLabelId = ((DomainEntity)l).Id;
                }
            }
        }
        /// <summary>
        /// Both sort helpers order by CreationDate ascending and create a new criteria on each
        /// call, so the queries below each get their own.
        /// </summary>
        private ISortingCriteria<AssetProjection> GetProjectionSortCriteria() {
            var sortingCriteria = SortingCriteria<AssetProjection>.CreateNew();
            sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.CreationDate);
            return sortingCriteria;
        }
        private ISortingCriteria<Asset> GetSortCriteria() {
            var sortingCriteria = SortingCriteria<Asset>.CreateNew();
            sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.CreationDate);
            return sortingCriteria;
        }
        /// <summary>
        /// Uses the same step-back rule as the cycle start but applies Warning and takes Date after
        /// subtracting. It returns null when Warning, its Unit or its Type is missing, or when the
        /// type is not listed.
        /// </summary>
        private DateTime? GetWarningDate(DateTime dueDate, AssetSchedule schedule) {
            if(schedule.Warning!=null&&schedule.Warning.Unit!=null&&schedule.Warning.Type!=null) {
                switch(schedule.Warning.Type.Value) {
                    case IntervalType.Day:
                        return dueDate.AddDays((double)schedule.Warning.Unit.Value*-1).Date;
                    case IntervalType.Month:
                        return dueDate.AddMonths(schedule.Warning.Unit.Value*-1).Date;
                    case IntervalType.Week:
                        return dueDate.AddDays((double)schedule.Warning.Unit.Value*7*-1).Date;
                    case IntervalType.Year:
                        return dueDate.AddYears(schedule.Warning.Unit.Value*-1).Date;
                }
            }
            return null;
        }
        /// <summary>
        /// Each metric key is prefixed with the event name. The duration is UtcNow minus
        /// processStart, rounded to two decimals, so processStart has to be a UTC time; 3.456
        /// seconds is reported as 3.46.
        /// </summary>
        private void InstrumentApplyAttachments(string eventName, string tenantId, int attachmentsCount, int assetCount, DateTime processStart) {
            var properties = new Dictionary<string, string>{ { "Tenant Id", tenantId } };
            var metrics = new Dictionary<string, double>{ { eventName+" - Attachment Count", attachmentsCount }, { eventName+" - Asset Count", assetCount }, { eventName+" - Duration In Seconds", Math.Round((DateTime.UtcNow-processStart).TotalSeconds, 2) } };
            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
        /// <summary>
        /// Reports the same asset count and duration as above, without the attachment count.
        /// </summary>
        private void InstrumentAssetTrackEvent(string eventName, string tenantId, int assetCount, DateTime processStart) {
            var properties = new Dictionary<string, string>{ { "Tenant Id", tenantId } };
            var metrics = new Dictionary<string, double>{ { eventName+" - Asset Count", assetCount }, { eventName+" - Duration In Seconds", Math.Round((DateTime.UtcNow-processStart).TotalSeconds, 2) } };
            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
        /// <summary>
        /// Also reports the number of tags, attributes and schedules in the edited properties,
        /// using 0 when an array is null.
        /// </summary>
        private void InstrumentEditProperties(string eventName, string tenantId, BasicAssetProperties simpleAsset, int assetCount, DateTime processStart) {
            var properties = new Dictionary<string, string>{ { "Tenant Id", tenantId } };
            var metrics = new Dictionary<string, double>{ { eventName+" - Tag Count", simpleAsset.TagIds!=null ? simpleAsset.TagIds.Length : 0 }, { eventName+" - Attribute Count", simpleAsset.Attributes!=null ? simpleAsset.Attributes.Length : 0 }, { eventName+" - Schedule Count", simpleAsset.Schedules!=null ? simpleAsset.Schedules.Length : 0 }, { eventName+" - Asset Count", assetCount }, { eventName+" - Duration In Seconds", Math.Round((DateTime.UtcNow-processStart).TotalSeconds, 2) } };
            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
        /// <summary>
        /// Builds queries that share the caller's criteria and advanced filters and differ in one
        /// extra In clause each: ownerId among the branch tenant ids, tenantId among them, and
        /// ecoCircleId among the matching circles. Access is checked with the same recursive flag
        /// that is used to gather the branches.
        /// </summary>
        private async Task<DomainEntityQuery<AssetProjection>[]> InternalBuildProjectQueries(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool recursive, bool orderBy) {
            if(!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive)) {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var tenants = await _tenantDomainService.GetBranches(tenantId, recursive);
            var tenantIds = tenants.Select(x => ((DomainEntity)x).Id).ToArray();
            var ecocircles = await UnitOfWork.GetRepository<EcoCircle>().GetAll("InternalBuildProjectQueries");
            // All eco-circles are loaded and filtered in memory. A circle is kept when its own
            // tenant is a branch tenant or when any of its tenant associations is.
            var ecocircleIds = ecocircles.ToArray().Where(x => tenantIds.Contains(x.TenantId)||x.TenantAssociations.Any(y => tenantIds.Contains(y.TenantId))).Select(x => x.Id).ToArray();
            const string ecoCircleIdPropertyName = "ecoCircleId";
            var ecoCirclesCriteria = SearchCriteriaItem<AssetProjection>.CreateNew(ecoCircleIdPropertyName, SearchCriteriaOperation.In, ecocircleIds, SearchCriteriaCondition.And);
            const string ownerPropertyName = "ownerId";
            var ownerCriteria = SearchCriteriaItem<AssetProjection>.CreateNew(ownerPropertyName, SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.And);
            const string tenantIdPropertyName = "tenantId";
            var tenantCriteria = SearchCriteriaItem<AssetProjection>.CreateNew(tenantIdPropertyName, SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.And);
            // BuildAdvancedFilters receives searchCriteria by ref and may replace it before the
            // three builders reuse it.
            var advancedFilters = BuildAdvancedFilters(ref searchCriteria); 
            var privateAssetCriteria = new SearchCriteriaExpressionBuilder<AssetProjection>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilters).AddSearchCriteriaItem(ownerCriteria).Build();
            var publicAssetCriteria = new SearchCriteriaExpressionBuilder<AssetProjection>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilters).AddSearchCriteriaItem(ecoCirclesCriteria).Build();
            var myTenanAssetCriteria = new SearchCriteriaExpressionBuilder<AssetProjection>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilters).AddSearchCriteriaItem(tenantCriteria).Build();
            // When orderBy is true each query sorts by CreationDate ascending; when it is false
            // the query carries no sort.
            var queries=new List<DomainEntityQuery<AssetProjection>> {
                DomainEntityQuery<AssetProjection>.CreateNew(privateAssetCriteria, orderBy ? GetProjectionSortCriteria() : null),
                DomainEntityQuery<AssetProjection>.CreateNew(myTenanAssetCriteria, orderBy ? GetProjectionSortCriteria() : null)
            };
            // With no matching circles the result holds two queries, owner and then tenant. When
            // circles match, the circle query is placed first, giving three.
            if(ecocircleIds.Any()) {
                queries.Insert(0,DomainEntityQuery<AssetProjection>.CreateNew(publicAssetCriteria, orderBy ? GetProjectionSortCriteria() : null));
            }
            return queries.ToArray();
        }
        #endregion
    }
}
