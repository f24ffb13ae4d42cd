/*
 * Drives the hose STS timer service over one hose and a newly added well location. The string is
 * fetched or created for the location, then the hose is added, the string started, a second start
 * refused, and the string stopped. After each step the hose's location and status are read from
 * the repository. Finally the stored action forms are checked for one of each kind.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class HoseStringTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IHoseSTSTimerDomainService Timer => _host.Service<IHoseSTSTimerDomainService>();

        /// <summary>
        /// Hose STS timer: connect a hose to the well's string, start and stop the string. The hose
        /// moves to the string's location, is in service while started and staged when stopped,
        /// and each action leaves a completed action form on the hose.
        /// </summary>
        [Fact]
        public async Task ConnectedHoseIsInServiceWhileItsStringRunsAndStagedOnceStopped()
        {
            await Seed.Basics(_host);
            var hose = await Seed.Asset(_host, "HOSE-1");
            var well = Location.CreateNew(_host.TenantId, "Well 12");
            await _host.Repository<Location>().Add(_host.TenantId, well);

            // A second call for the same location must return the same string id, so there is one
            // string per location.
            var hoseString = (HoseString)await Timer.GetOrCreateByLocationId(_host.TenantId, well.Id);
            Assert.Equal(hoseString.Id, ((HoseString)await Timer.GetOrCreateByLocationId(_host.TenantId, well.Id)).Id);
            await Timer.AddAssetsToHoseString(_host.TenantId, hoseString.Id, new[] { hose.Id });
            // Looking the string up by the hose's id proves the hose is linked to it.
            Assert.Equal(hoseString.Id, ((HoseString)await Timer.GetByAssetId(_host.TenantId, hose.Id)).Id);

            // Starting moves the linked hose to the string's location and sets it Active, as the
            // assertions that follow check.
            var started = await Timer.Start(_host.TenantId, hoseString.Id);

            Assert.Equal(HoseStringOperationStatus.Started, started.CurrentOperationStatus);
            Assert.Equal("Well 12", started.Location.Name);
            var running = await _host.Repository<Asset>().FindById(_host.TenantId, hose.Id);
            Assert.Equal(well.Id, running.LocationId);
            Assert.Equal(AssetStatusType.Active, running.CurrentStatus);
            // Starting a string that is already started throws.
            await Assert.ThrowsAsync<TESSALinkException>(() => Timer.Start(_host.TenantId, hoseString.Id));

            var stopped = await Timer.Stop(_host.TenantId, hoseString.Id);

            Assert.Equal(HoseStringOperationStatus.Stopped, stopped.CurrentOperationStatus);
            // A single operation holds both times, so stopping closes the operation that starting
            // opened.
            var operation = Assert.Single(stopped.Operations);
            Assert.Equal("Ivy Inspector", operation.StoppedBy);
            // Greater-or-equal allows a start and a stop that fall on the same instant.
            Assert.True(operation.StopTime >= operation.StartTime);
            Assert.Equal(AssetStatusType.Staged, (await _host.Repository<Asset>().FindById(_host.TenantId, hose.Id)).CurrentStatus);
            // Each stored form's "Type" field is read and sorted, so the check does not depend on
            // the order the forms were created; one form is expected per action.
            var actions = (await _host.Repository<Form>().GetAll(_host.TenantId)).Select(x => x.GetFieldByName("Type").Value?.ToString()).OrderBy(x => x);
            Assert.Equal(new[] { "Connection", "Start", "Stop" }, actions);
        }
    }
}
