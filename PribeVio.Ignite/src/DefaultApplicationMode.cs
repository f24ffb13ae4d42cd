/*
 * Tracks whether the application is online or offline, starting Online. ChangeMode sets any mode,
 * while SetOfflineMode and SetOnlineMode each force one fixed value.
 */
namespace PribeVio.Ignite
{
    public class DefaultApplicationMode : IApplicationMode
    {
        #region Properties

        public ApplicationMode Mode { get; private set; } = ApplicationMode.Online;

        #endregion

        #region Methods

        public void ChangeMode(ApplicationMode newMode)
        {
            if (Mode == newMode) return;

            Mode = newMode;
        }

        public void SetOfflineMode()
        {
            Mode = ApplicationMode.Offline;
        }

        public void SetOnlineMode()
        {
            Mode = ApplicationMode.Online;
        }
        #endregion
    }
}
