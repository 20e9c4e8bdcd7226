/*
 * Extension helpers: a null-or-whitespace check on strings, a range test on ints, destroying every
 * child of a transform, and getting a component from a direct child matched by exact name, or null
 * when no child has that name.
 */
using UnityEngine;

namespace Helpers.Extensions
{
    public static class ExtendedStrings
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }

    public static class ExtendedNumbers
    {
        /// <summary>
        /// Both bounds are exclusive: 3.IsBetween(1, 5) is true, but 5.IsBetween(1, 5) and
        /// 1.IsBetween(1, 5) are false.
        /// </summary>
        public static bool IsBetween(this int value, int min, int max) => value > min && value < max;
    }

    public static class ExtendedGameObjects
    {
        public static void ClearChildren(this Transform transform)
        {
            foreach (Transform child in transform)
                Object.Destroy(child.gameObject);
        }

        public static T Find<T>(this GameObject gameObject, string childName) where T : Component
        {
            foreach (Transform child in gameObject.transform)
                if (child.gameObject.name == childName)
                    return child.GetComponent<T>();
            return null;
        }
    }
}
