/*
 * Optional description text with a helper that turns literal backslash-n pairs into real line
 * breaks.
 */
namespace Obbenor.Game.Data
{
    public class DescriptionData : StaticDataComponent
    {
        public bool ShowDescription = false;
        public string Description;

        public string GetDescriptionWithLineBreaks()
        {
            return Description.Replace("\\n" , "\n");
        }
    }
}
