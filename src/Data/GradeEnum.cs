namespace Obbenor.Game.Data
{
    /// <summary>
    /// Refugee grades from lowest to highest. The values 0 to 3 index grade icons, effects and
    /// chance tables, and are written into refugee string ids.
    /// </summary>
    public enum GradeEnum
    {
        Junior = 0,
        Senior = 1,
        Elite = 2,
        Hero = 3
    }
}
