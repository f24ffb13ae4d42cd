/*
 * Builds and runs one N1QL query that returns assets matched together with their latest
 * check-in/out record and their form records, filtered by tenant and, when given, by eco-circle.
 * The search criteria are split by property-name prefix into check-in/out, form and asset
 * conditions, and each condition string is appended to every arm of the query. Extra UNION arms
 * are added for eco-circle assets and, when the only check-in/out filter is a check-in operation
 * type, for assets never checked in or out. Paging is applied to the whole union, and the rows
 * come back as projections.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Tenants;
using IdentityModel.Client;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web;
using Microsoft.Extensions.Options;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Forms;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;
using PribeVio.Ignite.Synchronization;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        /// <summary>
        /// Returns assets together with their latest check-in/out record and their forms. A null
        /// tenantIds throws from Select. An empty tenantIds gives "IN []" in the tenant arms, so
        /// those arms match no rows.
        /// </summary>
        private async Task<IAssetProjection[]> InternalBuildProjectQueriesWithCheckInOutAndFormFilters(ISearchCriteria<AssetProjection> searchCriteria, string[] tenantIds, string[] ecoCircleIds)
        {
            // Items are routed by prefix: "assetCheckInOut…" and "form…" go to their own joined
            // documents, and everything else is taken to be an asset field.
            string assetCheckInOutStatement = BuildStringSearchCriteria(
                searchCriteria.Items.Where(x => x.PropertyName.StartsWith("assetCheckInOut")).ToArray()
            );

            string formStatement = BuildStringSearchCriteria(
                searchCriteria.Items.Where(x => x.PropertyName.StartsWith("form")).ToArray()
            );

            // Only the asset conditions receive the alias "a". The other two statements are left
            // with their own names, which match the join aliases assetCheckInOut and form.
            string assetStatement = BuildStringSearchCriteria(
                searchCriteria.Items.Where(x => !x.PropertyName.StartsWith("assetCheckInOut") && !x.PropertyName.StartsWith("form")).ToArray(),
                "a"
            );

            // The select list is built from AssetProjection and is placed inside the braces, so
            // each row has an id plus a "contents" object.
            string projectedFields = BuildStringSelectStatement("a", typeof(AssetProjection));

            // The lastOperation subquery finds, for each asset, the greatest operationDate among
            // the tenants' non-deleted check-in/out rows. Joining back on that date keeps only the
            // latest row. The inner join on form yields one row per matching form, so an asset
            // without forms is dropped. Each optional statement is added with " AND " only when it
            // is non-empty.
            string[] commandList = {
                @$"SELECT META(a).id,
                        {{
                            {projectedFields}
                        }} contents
                        FROM
                            (SELECT c.assetId, MAX(c.operationDate) lastCheckOperationDate
                            FROM `[bucketName]` c
                            WHERE c.type = 'assetCheckInOut'
                                AND NOT c.isDeleted
                                AND c.tenantId IN [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}GROUP BY c.assetId) lastOperation
                        INNER JOIN `[bucketName]` a ON meta(a).id = lastOperation.assetId
                        INNER JOIN `[bucketName]` assetCheckInOut ON assetCheckInOut.assetId = META(a).id
                        INNER JOIN `[bucketName]` form ON form.asset.id = META(a).id
                        WHERE a.type = 'asset'
                            AND NOT assetCheckInOut.isDeleted
                            AND assetCheckInOut.type = 'assetCheckInOut'
                            AND assetCheckInOut.operationDate = lastOperation.lastCheckOperationDate
                            AND NOT a.isDeleted
                            AND form.type = 'form'
                            AND NOT form.isDeleted
                            AND a.tenantId in [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}{(!String.IsNullOrEmpty(assetStatement) ? " AND " + assetStatement + " " : "")}{Environment.NewLine}{(!String.IsNullOrEmpty(assetCheckInOutStatement) ? " AND " + assetCheckInOutStatement + " " : "")}{Environment.NewLine}{(!String.IsNullOrEmpty(formStatement) ? " AND " + formStatement + " " : "")}"
            };

            string command = String.Concat(commandList);
            // The eco-circle arm repeats the tenant arm but selects assets by ecoCircleId instead
            // of tenantId. Its lastOperation subquery is still restricted to the tenants'
            // check-in/out rows.
            if (ecoCircleIds is not null && ecoCircleIds.Any())
            {
                // The tenant query is wrapped in parentheses before the UNION so that it stands as
                // one arm.
                string[] strings = {
                    $"({command})",
                    Environment.NewLine,
                    $@"UNION
                (SELECT META(a).id,
                {{
                    {projectedFields}
                }} contents
                FROM
                    (SELECT c.assetId, MAX(c.operationDate) lastCheckOperationDate
                    FROM `[bucketName]` c
                    WHERE c.type = 'assetCheckInOut'
                        AND NOT c.isDeleted
                        AND c.tenantId IN [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}GROUP BY c.assetId) lastOperation
                INNER JOIN `[bucketName]` a ON meta(a).id = lastOperation.assetId
                INNER JOIN `[bucketName]` assetCheckInOut ON assetCheckInOut.assetId = META(a).id
                INNER JOIN `[bucketName]` form ON form.asset.id = META(a).id
                WHERE a.type = 'asset'
                    AND NOT assetCheckInOut.isDeleted
                    AND assetCheckInOut.type = 'assetCheckInOut'
                    AND assetCheckInOut.operationDate = lastOperation.lastCheckOperationDate
                    AND NOT a.isDeleted
                    AND form.type = 'form'
                    AND NOT form.isDeleted
                    AND a.ecoCircleId in [{String.Join(",", ecoCircleIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}{(!String.IsNullOrEmpty(assetStatement) ? " AND " + assetStatement + " " : "")}{Environment.NewLine}{(!String.IsNullOrEmpty(assetCheckInOutStatement) ? " AND " + assetCheckInOutStatement + " " : "")}{Environment.NewLine}{(!String.IsNullOrEmpty(formStatement) ? " AND " + formStatement + " " : "")}){Environment.NewLine}"
                };

                command = String.Concat(strings);
            }

            // Value1 is read with ToString(), so it must be non-null on any item named
            // "assetCheckInOut.operationType".
            if (searchCriteria.Items.Any(x => x.PropertyName == "assetCheckInOut.operationType" && x.Value1.ToString() == "check-in"))
            {
                // The never-checked arm is added only when no other check-in/out filter is present,
                // since an asset with no check-in/out row has no such field to match.
                if (!searchCriteria.Items.Any(x => x.PropertyName.StartsWith("assetCheckInOut") && x.PropertyName != "assetCheckInOut.operationType"))
                {
                    // The tenant query is parenthesized here only when the eco-circle branch above
                    // has not already done so, so that the new UNION sees it as one arm.
                    if (!command.StartsWith("("))
                    {
                        command = "(" + command + ")" + Environment.NewLine;
                    }

                    // This arm selects assets with no non-deleted check-in/out row for the
                    // tenants, joined to their forms. There is no assetCheckInOut alias here, so
                    // the check-in clause is cut out of the statement. For example, " AND
                    // LOWER(`assetCheckInOut`.`operationType`) = 'check-in' " becomes "  ". When
                    // eco-circle ids are given, a matching never-checked arm for those eco-circles
                    // is appended as well.
                    string[] strings = {
                        command,
                        $@"UNION
                        (SELECT META(a).id,
                        {{
                            {projectedFields}
                        }} contents
                        FROM `[bucketName]` a
                        INNER JOIN `[bucketName]` form ON form.asset.id = META(a).id
                        WHERE META(a).id NOT IN (
                            SELECT DISTINCT RAW c.assetId
                            FROM `[bucketName]` c
                            WHERE c.type = 'assetCheckInOut'
                                AND NOT c.isDeleted
                                AND c.tenantId IN [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}]) {Environment.NewLine}
                            AND a.type = 'asset'
                            AND NOT a.isDeleted
                            AND form.type = 'form'
                            AND NOT form.isDeleted
                            AND a.tenantId in [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}{(!String.IsNullOrEmpty(assetStatement) ? " AND " + assetStatement + " " : "")}{Environment.NewLine}{((!String.IsNullOrEmpty(assetCheckInOutStatement) ? " AND " + assetCheckInOutStatement + " " : "").Replace("AND LOWER(`assetCheckInOut`.`operationType`) = 'check-in'", ""))}{Environment.NewLine}{(!String.IsNullOrEmpty(formStatement) ? " AND " + formStatement + " " : "")}){Environment.NewLine}{(ecoCircleIds is not null && ecoCircleIds.Any() ? 
                        $@"UNION
                            (SELECT META(a).id,
                            {{
                                {projectedFields}
                            }} contents
                            FROM `[bucketName]` a
                            INNER JOIN `[bucketName]` form ON form.asset.id = META(a).id
                            WHERE META(a).id NOT IN (
                                SELECT DISTINCT RAW c.assetId
                                FROM `[bucketName]` c
                                WHERE c.type = 'assetCheckInOut'
                                    AND NOT c.isDeleted
                                    AND c.tenantId IN [{String.Join(",", tenantIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}]) {Environment.NewLine}
                            AND a.type = 'asset'
                            AND NOT a.isDeleted
                            AND form.type = 'form'
                            AND NOT form.isDeleted
                            AND a.ecoCircleId in [{String.Join(",", ecoCircleIds.Select(x => "'" + EscapeQueryLiteral(x) + "'").ToArray())}] {Environment.NewLine}{(!String.IsNullOrEmpty(assetStatement) ? " AND " + assetStatement + " " : "")}{Environment.NewLine}{((!String.IsNullOrEmpty(assetCheckInOutStatement) ? " AND " + assetCheckInOutStatement + " " : "").Replace("AND LOWER(`assetCheckInOut`.`operationType`) = 'check-in'", ""))}{Environment.NewLine}{(!String.IsNullOrEmpty(formStatement) ? " AND " + formStatement + " " : "")})" : "")}"
                    };

                    command = String.Concat(strings);
                }
            }

            // The query is a plain UNION, so an asset matched by more than one arm is returned
            // only once when the rows are identical. LIMIT and OFFSET page the union as a whole.
            command += $"{Environment.NewLine}{(searchCriteria.PageSize == null ? "" : $"LIMIT {searchCriteria.PageSize}")}{Environment.NewLine}{(searchCriteria.PageNumber == null ? "" : $"OFFSET {(searchCriteria.PageNumber - 1) * (searchCriteria.PageSize ?? 1)}")}";
            // Paging is added to the command sent here. With PageSize 20 and PageNumber 3, it ends
            // in "LIMIT 20" and "OFFSET 40". With a PageNumber but no PageSize, no LIMIT is added
            // and the offset counts in steps of 1, so PageNumber 3 gives "OFFSET 2".
            Asset[] queryResult = await Repository.Query(command);

            // The union is limited as a whole, so this cut leaves its rows as they are.
            if (searchCriteria.PageSize != null)
            {
                // The second PageSize test repeats the outer one. Count() on the array gives its
                // length.
                if (queryResult.Count() > searchCriteria.PageSize && searchCriteria.PageSize is not null)
                {
                    // The cast to int is needed because Take takes an int and PageSize is
                    // nullable.
                    queryResult = queryResult.Take((int)searchCriteria.PageSize).ToArray();
                }
            }

            // Array covariance lets the Asset[] be returned as IAssetProjection[] without copying.
            return queryResult;
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted query literal. A null value returns
        /// null, which the callers' string concatenation turns into ''.
        /// </summary>
        private static string EscapeQueryLiteral(string value)
        {
            // Backslashes are doubled and single quotes are doubled. For example, a'b\c becomes
            // a''b\\c, so the value cannot end the surrounding quotes.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
