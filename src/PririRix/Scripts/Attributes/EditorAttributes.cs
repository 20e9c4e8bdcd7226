/*
 * Two inspector attributes with no logic of their own: a read-only marker and a method name for a
 * button.
 */
using UnityEngine;

namespace Editor
{
    public class ReadOnlyAttribute : PropertyAttribute { }

    public class InspectorButtonAttribute : PropertyAttribute
    {
        public readonly string MethodName;

        public InspectorButtonAttribute(string methodName) => MethodName = methodName;
    }
}
