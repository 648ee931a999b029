/*
 * Callbacks for showing a maintenance notice popup with its remaining time.
 */
namespace Obbenor.Game.Core
{
    public interface IMaintenanceHandler
    {
        void MaintenanceNoticePopup(int remainingTime);
        void MaintenanceNoticePopupDisplayedDelay();
    }
}
