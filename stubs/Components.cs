// Stand-ins for Unity's renderer, physics and audio components (UnityEngine), UnityEvent (UnityEngine.Events),
// uGUI (UnityEngine.UI, UnityEngine.EventSystems) and TextMeshPro (TMPro). Nothing is drawn or heard: values are
// kept for the runner's `show`, and AudioSource.PlayOneShot prints one line.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly Dictionary<string, float> floats;
        public Material() { floats = new Dictionary<string, float>(); }
        public Material(Material source) { name = source.name; color = source.color; floats = new Dictionary<string, float>(source.floats); }
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Only "_Color" is kept, as the material color; any other color property is dropped here,
        /// while Unity stores it on the material.
        /// </summary>
        public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
    }

    public class Renderer : Component
    {
        Material assigned;
        bool instanced;

        // Each renderer gets its own copy of its material on the first get, as in Unity.
        public Material material
        {
            get
            {
                if (!instanced) { assigned = assigned is null ? new Material() : new Material(assigned); instanced = true; }
                return assigned;
            }
            set { assigned = value; instanced = false; }
        }
        internal Material shown => assigned;
    }

    public class LineRenderer : Renderer
    {
        internal Vector3[] points = new Vector3[2];
        public bool useWorldSpace { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class Sprite : Object { }
    public class Canvas : Behaviour { }
    public class Rigidbody2D : Component { public bool isKinematic { get; set; } }
    public class AudioClip : Object { }
    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float spatialBlend { get; set; }

        public void PlayOneShot(AudioClip clip) => Debug.Log(string.Format(CultureInfo.InvariantCulture,
            "PlayOneShot {0}/{1} {2} volume {3:F2} pan {4:F2}", transform.parent?.name, name, clip?.name, volume, panStereo));
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
    public class StandaloneInputModule : Behaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) { }
        public InputButton button { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        int current;
        public List<OptionData> options { get; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == current) return;
                current = (int)v;
                onValueChanged.Invoke(current);
            }
        }

        /// <summary>
        /// The input is stored as given, unlike TextMeshPro, which clamps it to the option range
        /// before storing.
        /// </summary>
        public void SetValueWithoutNotify(int input) => current = input;

        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
    }
}
