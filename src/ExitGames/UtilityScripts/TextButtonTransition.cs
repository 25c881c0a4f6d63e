/*
 * Changes the required Text component's colour to HoverColor while the pointer is over it and back
 * to NormalColor when the pointer leaves. The Text is cached in Awake, before either handler runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExitGames.UtilityScripts
{
    [RequireComponent(typeof(Text))]
    public partial class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color HoverColor;
        public Color NormalColor;

        Text _text;

        public void Awake()
        {
            _text = GetComponent<Text>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _text.color = HoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _text.color = NormalColor;
        }
    }
}
