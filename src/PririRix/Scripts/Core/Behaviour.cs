/*
 * A MonoBehaviour base with overridable Awake and OnDestroy hooks, plus static helpers: Log routes
 * a message to Debug by level and can also append it to a file, Error logs at error level, and
 * CreateGameObject makes a new object with one component.
 */
using System.IO;
using Helpers.Extensions;
using UnityEngine;

namespace Core
{
    public delegate void VoidCallback();
    public delegate void StringCallback(string value);

    public class Behaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnDestroy() { }

        /// <summary>
        /// Only Error and Warning get their own Debug call, and every other LogType goes to
        /// Debug.Log. Unless IsNullOrWhiteSpace judges the path blank, a line such as "[Warning]
        /// text" is also appended to that file.
        /// </summary>
        public static void Log(object message, LogType type = LogType.Log, string GenerateLogFile = "")
        {
            switch (type)
            {
                case LogType.Error:
                    Debug.LogError(message);
                    break;
                case LogType.Warning:
                    Debug.LogWarning(message);
                    break;
                default:
                    Debug.Log(message);
                    break;
            }

            if (!GenerateLogFile.IsNullOrWhiteSpace())
                File.AppendAllText(GenerateLogFile, $"[{type}] {message}\n");
        }

        public static void Error(object message) => Log(message, LogType.Error);

        public static T CreateGameObject<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
    }
}
