/*
 * Notification calls keyed by integer id: set-up, sending with title, message and seconds, and
 * cancelling one or all; each body is empty.
 */
namespace Obbenor.Game.Util
{
    public class IOSNotification
    {
        public void Initialize()
        {

        }

        public void SendNotification(int id, string title, string message, int seconds)
        {

        }

        public void CancelNotification(int id)
        {

        }

        public void CancelAllNotification()
        {

        }
    }
}
