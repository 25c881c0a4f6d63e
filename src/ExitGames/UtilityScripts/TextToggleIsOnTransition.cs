/*
 * Colours the required Text with one of four colours, picked from whether the toggle is on and
 * whether the pointer is hovering. The toggle listener is added in OnEnable and removed in
 * OnDisable, so a disabled object stops reacting.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExitGames.UtilityScripts
{
    [RequireComponent(typeof(Text))]
    public partial class TextToggleIsOnTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Toggle toggle;
        public Color HoverOnColor;
        public Color HoverOffColor;
        public Color NormalOnColor;
        public Color NormalOffColor;

        Text _text;
        bool isHover;

        public void OnEnable()
        {
            _text = GetComponent<Text>();
            this.toggle.onValueChanged.AddListener(OnValueChanged);
        }

        public void OnDisable()
        {
            this.toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        public void OnValueChanged(bool isOn)
        {
            // isHover, set by the pointer handlers, chooses between hover and normal colours, and
            // isOn chooses between on and off. For example, a toggle that is off while hovered
            // gets HoverOffColor.
            _text.color = isHover ? isOn ? HoverOnColor : HoverOffColor : isOn ? NormalOnColor : NormalOffColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isHover = true;
            _text.color = this.toggle.isOn ? HoverOnColor : HoverOffColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHover = false;
            _text.color = this.toggle.isOn ? NormalOnColor : NormalOffColor;
        }
    }
}
