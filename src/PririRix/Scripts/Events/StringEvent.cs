/*
 * Serializable UnityEvent whose listeners receive a single string argument.
 */
using System;
using UnityEngine.Events;

namespace Controllers.Utility.Events
{
    [Serializable]
    public class StringEvent : UnityEvent<string> { }
}
