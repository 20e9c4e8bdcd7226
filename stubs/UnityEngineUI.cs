// Stand-in for Unity's UI and events modules: the fields that the scripts set and the events that they raise.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        /// <summary>
        /// Starts null here, unlike Unity's Text, which starts as an empty string.
        /// </summary>
        public string text { get; set; }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }

    public class InputField : MonoBehaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;

        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        event Action<T0> listeners;

        public void AddListener(Action<T0> call) => listeners += call;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}
