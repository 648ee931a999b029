/*
 * Stretches the left and right background pieces around a fixed middle piece so that together they
 * span a grid of cells. The combined width of all cells and spacings, minus the middle piece and
 * one spacing, is split evenly between the two sides.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
  public class UnlockContentBackgroundUI : MonoBehaviour
  {
    #pragma warning disable 0649
    public RectTransform MiddleBackground;
    public RectTransform LeftBackground;
    public RectTransform RightBackground;

    public GridLayoutGroup GridLayoutGroup;
    #pragma warning restore 0649

    public void SetListSize(int cellCount)
    {
      // Example: cell 100, spacing 10, 3 cells, middle 50 gives 330 - 60 = 270, so each side gets
      // 135.
      float totalWidth = ( GridLayoutGroup.cellSize.x + GridLayoutGroup.spacing.x )*cellCount;
      totalWidth -= MiddleBackground.sizeDelta.x + GridLayoutGroup.spacing.x;

      Vector2 leftSize = LeftBackground.sizeDelta;
      leftSize.x = totalWidth/2;
      LeftBackground.sizeDelta = leftSize;

      Vector2 rightSize = RightBackground.sizeDelta;
      rightSize.x = totalWidth/2;
      RightBackground.sizeDelta = rightSize;
    }
  }
}
