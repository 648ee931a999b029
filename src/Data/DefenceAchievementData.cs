/*
 * A serializable record that holds a single defence achievement count.
 */
namespace Obbenor.Game.Data
{
    [System.Serializable]
    public class DefenceAchievementData
    {
        public int Count;
    }
}
