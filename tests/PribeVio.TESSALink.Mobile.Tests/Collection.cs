using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>The app's state is static (App, Application.Current): its tests run one at a time.</summary>
    [CollectionDefinition(nameof(MobileApp), DisableParallelization = true)]
    public class MobileAppCollection
    {
    }
}
