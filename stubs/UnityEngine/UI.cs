// Stand-in for the Unity engine: the UI components and events the scripts use.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Color color = Color.white;
    }

    /// <summary>
    /// What the pointer can press.
    /// </summary>
    public abstract class Selectable : Component
    {
        internal abstract void Press();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        internal override void Press()
        {
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        bool on;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        /// <summary>
        /// Setting a new value fires onValueChanged with it.
        /// </summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override void Press()
        {
            // Pressing only turns the toggle on, unlike Unity, whose click flips isOn. A pressed
            // toggle that is already on stays on and fires nothing.
            isOn = true;
        }
    }
}
