// Stands in for TextMesh Pro (TMPro): text components that hold their state.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
