/*
 * Static data component holding an enum of rating-review popup trigger kinds, with explicit values
 * starting at 2.
 */
namespace Obbenor.Game.Data
{
    public class AccomplishedActionData : StaticDataComponent
    {
        public enum AccomplishedActionType
        {
            RatingReviewPopup_Pvp = 2,
            RatingReviewPopup_Pve1 = 3,
            RatingReviewPopup_Pve2 = 4,
            RatingReviewPopup_PromotedToSilver = 5,
            RatingReviewPopup_PromotedToGold = 6,
        };
    }
}
