/*
 * Re-raises Unity EventSystem pointer callbacks (click, drag start, drag, drag end) as four
 * inspector-assignable UnityEvents, so other components can react to pointer input on this object
 * without polling the mouse. Each interface method forwards its PointerEventData unchanged to the
 * matching event. No state is kept between calls.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// UnityのInputSystemのInput.GetMouseButtondownを使わずに
    /// PointerEventをベースにゲームの入力を受け取れるクラス
    /// </summary>
    public class DragEventHandler : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Unity's inspector can only serialize and show a UnityEvent with an argument through a
        /// concrete, non-generic, [Serializable] subclass like this one.
        /// </summary>
        [Serializable]
        public class DragEvent : UnityEngine.Events.UnityEvent<PointerEventData>
        {
        }

        /// <summary>
        /// PointerClickイベントを受け取る時に発生
        /// </summary>
        [SerializeField]
        public DragEvent PointerClick;
        /// <summary>
        /// BeginDragイベントを受け取る時に発生
        /// </summary>
        [SerializeField]
        public DragEvent BeginDrag;
        /// <summary>
        /// Dragイベントを受け取る時に発生
        /// </summary>
        [SerializeField]
        public DragEvent Drag;
        /// <summary>
        /// EndDragイベントを受け取る時に発生
        /// </summary>
        [SerializeField]
        public DragEvent EndDrag;

        /// <summary>
        /// IPointerClickHandlerのインターフェースメソッド
        /// Pointerのクリックイベントを受け取る時に呼ばれる
        /// </summary>
        /// <param name="eventData">PointerEventData</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Fires only when the EventSystem sends a click to this object, which needs a
            // raycast-receiving graphic or collider on it.
            PointerClick.Invoke(eventData);
        }

        /// <summary>
        /// IBeginDragHandlerのインターフェースメソッド
        /// Pointerのドラッグを始めるタイミングで呼ばれる
        /// </summary>
        /// <param name="eventData">PointerEventData</param>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // The EventSystem picks the object implementing IDragHandler as the drag target, so
            // this and OnEndDrag are only received because OnDrag is implemented too.
            BeginDrag.Invoke(eventData);
        }

        /// <summary>
        /// IDragHandlerのインターフェースメソッド
        /// Pointerのドラッグ中、毎フレーム呼ばれる
        /// </summary>
        /// <param name="eventData">PointerEventData</param>
        public void OnDrag(PointerEventData eventData)
        {
            // Called for each pointer move while the drag is active, so listeners on Drag should
            // stay cheap.
            Drag.Invoke(eventData);
        }

        /// <summary>
        /// IEndDragHandlerのインターフェースメソッド
        /// Pointerのドラッグをやめる時に渡される
        /// </summary>
        /// <param name="eventData">PointerEventData</param>
        public void OnEndDrag(PointerEventData eventData)
        {
            EndDrag.Invoke(eventData);
        }
    }
}
