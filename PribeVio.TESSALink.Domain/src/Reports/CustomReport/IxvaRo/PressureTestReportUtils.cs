/*
 * Turns a pressure test report's input parameters into search criteria over forms.
 * BuildSearchExpression always adds fixed filters for pass/fail forms that are not in progress. It
 * then adds one item for each parameter that is filled in. Text fields take their match operation
 * from ParseOperation, which reads either an operation string or an exact-match flag. The class
 * keeps no state, so each call builds its criteria from its input alone.
 */
using System.Linq;

using PribeVio.Ignite.Search;

using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.IxvaRo
{
    public static class PressureTestReportUtils
    {
        
        /// <summary>
        /// Starts from an empty criteria list, so only the items added below take effect. Each
        /// optional filter is added only when its parameter is set, and an unset parameter leaves
        /// that field unfiltered.
        /// </summary>
        public static SearchCriteria<Form> BuildSearchExpression(IPressureTestReportInputParameters inputParameter)
        {
            var SearchExpr = Ignite.Search.SearchCriteria<Form>.CreateNew(new Ignite.Search.SearchCriteriaItem<Form>[] {});

            // Fixed filters applied on every call: only pass/fail forms whose status is not
            // InProgress.
            SearchExpr.AddItem("isPassFail", Ignite.Search.SearchCriteriaOperation.Equal, true);
            SearchExpr.AddItem("status", Ignite.Search.SearchCriteriaOperation.NotEqual, FormStatus.InProgress);
            SearchExpr.AddItem("status", Ignite.Search.SearchCriteriaOperation.NotEqual, FormStatus.InProgress);
            SearchExpr.AddItem("status", Ignite.Search.SearchCriteriaOperation.NotEqual, FormStatus.InProgress);

            // Blank text counts as unset, so an empty asset number adds no filter rather than
            // matching empty values.
            if(inputParameter.AssetNumber != null && !string.IsNullOrEmpty(inputParameter.AssetNumber))
            {
                SearchExpr.AddItem("asset.number", ParseOperation(inputParameter.AssetNumberOperation, inputParameter.AssetNumberExact), inputParameter.AssetNumber);
            }

            if(inputParameter.CustPO != null && !string.IsNullOrEmpty(inputParameter.CustPO))
            {
                SearchExpr.AddItem("custPO", ParseOperation(inputParameter.CustPOOperation, inputParameter.CustPOExact), inputParameter.CustPO);
            }

            if(inputParameter.FormTemplate != null)
            {
                SearchExpr.AddItem("formTemplateId", Ignite.Search.SearchCriteriaOperation.Equal, inputParameter.FormTemplate.Id);
            }

            if (inputParameter.FormType != null)
            {
                SearchExpr.AddItem("formTypeId", Ignite.Search.SearchCriteriaOperation.Equal, inputParameter.FormType.Id);
            }

            if (inputParameter.Location != null)
            {
                SearchExpr.AddItem("asset.location.id", Ignite.Search.SearchCriteriaOperation.Equal, inputParameter.Location.Id);
            }

            if (inputParameter.Order != null && !string.IsNullOrEmpty(inputParameter.Order))
            {
                SearchExpr.AddItem("order", ParseOperation(inputParameter.OrderOperation, inputParameter.OrderExact), inputParameter.Order);
            }

            // Orders is checked separately from Order, so both can add an "order" item to the same
            // criteria. An empty list adds nothing.
            if (inputParameter.Orders != null && inputParameter.Orders.Any())
            {
                SearchExpr.AddItem("order", Ignite.Search.SearchCriteriaOperation.In, inputParameter.Orders);
            }

            if (inputParameter.Owner != null)
            {
                SearchExpr.AddItem("asset.owner.id", Ignite.Search.SearchCriteriaOperation.Equal, inputParameter.Owner.Id);
            }

            if (inputParameter.PerformedBy != null && !string.IsNullOrEmpty(inputParameter.PerformedBy))
            {
                SearchExpr.AddItem("performedBy", Ignite.Search.SearchCriteriaOperation.Contains, inputParameter.PerformedBy);
            }

            if (inputParameter.AssetSerialNumber != null && !string.IsNullOrEmpty(inputParameter.AssetSerialNumber))
            {
                SearchExpr.AddItem("asset.serialNumber", ParseOperation(inputParameter.AssetSerialNumberOperation, inputParameter.AssetSerialNumberExact), inputParameter.AssetSerialNumber);
            }

            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0)
            {
                // The tag objects are reduced to their TagId values, which are matched with In
                // against the asset's tags.
                SearchExpr.AddItem("asset.tags", Ignite.Search.SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.TagId).ToArray());
            }

            // The range item is added when either bound is set, so one of the two values passed
            // may be null.
            if (inputParameter.CompletedDateStart != null || inputParameter.CompletedDateEnd != null)
            {
                SearchExpr.AddItem("completedDate", Ignite.Search.SearchCriteriaOperation.Between, inputParameter.CompletedDateStart, inputParameter.CompletedDateEnd);
            }

            return SearchExpr;
        }

        /// <summary>
        /// Picks the match operation for a text filter. A non-empty operation string wins over the
        /// exact-match flag. For example, " Contains " is trimmed and lowercased to "contains" and
        /// gives Contains, while unknown text such as "endswith" falls back to StartsWith.
        /// </summary>
        private static Ignite.Search.SearchCriteriaOperation ParseOperation(string operation, bool? isExactMatch)
        {
            if(!string.IsNullOrEmpty(operation))
            {
                switch (operation?.Trim().ToLower())
                {
                    case "startswith":
                        return Ignite.Search.SearchCriteriaOperation.StartsWith;
                    case "contains":
                        return Ignite.Search.SearchCriteriaOperation.Contains;
                    case "=":
                        return Ignite.Search.SearchCriteriaOperation.Equal;
                    default:
                        return Ignite.Search.SearchCriteriaOperation.StartsWith;
                }
            }
            else
            {
                // With no operation string, only an isExactMatch of true gives Equal; null or
                // false gives StartsWith.
                if(isExactMatch.HasValue && isExactMatch.Value)
                {
                    return Ignite.Search.SearchCriteriaOperation.Equal;
                }
                
                return Ignite.Search.SearchCriteriaOperation.StartsWith;
            }
        }
    }
}
