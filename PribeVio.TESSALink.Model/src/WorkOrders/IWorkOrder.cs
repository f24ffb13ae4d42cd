using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using System;

namespace PribeVio.TESSALink.Model.WorkOrders
{
    /// <summary>
    /// A work order: a numbered job for a customer at a location, worked through pallets.
    /// </summary>
    public interface IWorkOrder : IAggregateRoot
    {
        IdNameValueObject Customer { get; }
        string CustomerId { get; }
        int Level { get; }
        IdNameValueObject Location { get; }
        string LocationId { get; }
        string Number { get; }
        string Progress { get; }
        DateTime? StartedOn { get; }
        DateTime? UTCalibrationDate { get; }
        string UTScannerSerial { get; }
        string WorkOrderBandColor { get; }

        WorkOrder SetCustomer(ITenant customer);
        WorkOrder SetLocation(ILocation location);
        WorkOrder SetStartedOn(DateTime? startedOn);
    }
}
