/*
 * Two genders, MALE and FEMALE, valued 0 and 1 in order.
 */
namespace Obbenor.Game.Data
{
    public enum GenderEnum
    {
        MALE,
        FEMALE
    }
}
