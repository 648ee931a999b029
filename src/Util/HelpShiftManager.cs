// Stands in for the HelpShift support SDK glue (FAQ and inbox views), which is absent: each view
// request does nothing.
namespace Obbenor.Game.Util
{
    public class HelpShiftManager
    {
        private static HelpShiftManager instance;

        public static HelpShiftManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HelpShiftManager();
                }
                return instance;
            }
        }

        public void ShowFAQ()
        {
        }

        public void ShowPaticularFAQItem(int publishID)
        {
        }

        public void ShowPaticularFAQSection(int sectionID)
        {
        }

        public void ShowInbox()
        {
        }
    }
}
