// Stand-in for the game engine's UI: texts, images, buttons, sliders, dropdowns, input fields and outlines (state only).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; }

    public class Text : Graphic { public string text = ""; }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Texture mainTexture => sprite != null ? sprite.texture : null;
    }

    public class Selectable : MonoBehaviour { public bool interactable = true; }

    public class Button : Selectable { public UnityEvent onClick = new UnityEvent(); }

    /// <summary>
    /// A plain field: any number is kept and nothing is notified, whereas Unity clamps the value to
    /// the slider's range and raises onValueChanged.
    /// </summary>
    public class Slider : Selectable { public float value; }

    public class InputField : Selectable { public string text = ""; }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;

        public void ClearOptions() { options.Clear(); value = 0; }
    }

    public class Outline : MonoBehaviour { public Color effectColor = new Color(0, 0, 0, 0.5f); }
}
