/*
 * Freezes the nearest parent ScrollRect while a pointer is held down on this object, so that a
 * press on a list button does not drag the list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExitGames.UtilityScripts
{
    public partial class ButtonInsideScrollList : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        ScrollRect scrollRect;

        void Start()
        {
            scrollRect = this.GetComponentInParent<ScrollRect>();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (scrollRect != null)
            {
                scrollRect.StopMovement();
                scrollRect.enabled = false;
            }
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            // This re-enables only a scroll rect that is disabled, undoing what OnPointerDown did.
            if (scrollRect != null && scrollRect.enabled == false)
            {
                scrollRect.enabled = true;
            }
        }
    }
}
