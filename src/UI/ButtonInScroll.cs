using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// A button inside a scroll view: drags started on it scroll the view instead of stopping at
    /// the button.
    /// </summary>
    public class ButtonInScroll : Button, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public ScrollRect Scroll;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (Scroll != null)
            {
                Scroll.OnBeginDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Scroll != null)
            {
                Scroll.OnDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (Scroll != null)
            {
                Scroll.OnEndDrag(eventData);
            }
        }
    }
}
