// Stand-in for Unity UI (UnityEngine.UI) and TextMesh Pro (TMPro): plain components holding what the screens set
// and read. There are no UI events: the host calls the handler that a click would.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Toggle : Component
    {
        public bool isOn;
    }

    public class InputField : Component
    {
        public string text = "";
    }

    public class Dropdown : Component
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        int selected;
        public List<OptionData> options = new List<OptionData>();

        // as in Unity, the value stays within the options
        public int value
        {
            get => selected;
            set => selected = System.Math.Clamp(value, 0, System.Math.Max(options.Count - 1, 0));
        }
        public Text captionText = new Text();
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }

    public class TMP_InputField : Component
    {
        public string text = "";
        public bool isFocused;
        public void Select() { isFocused = true; }
    }

    public class TMP_Dropdown : Component
    {
        public int value;
    }
}
