/*
 * A component base that records the most recently woken instance as the static instance and clears
 * it on destroy only if it is still that one. Setting DontDestroy to true keeps its object across
 * scene loads.
 */
namespace Core
{
    public class Singelton<T> : Behaviour where T : Singelton<T>
    {
        static T instance;

        protected bool DontDestroy
        {
            set
            {
                if (value)
                    DontDestroyOnLoad(gameObject);
            }
        }

        public static bool Exists() => instance != null;

        public static T Instance() => instance;

        protected override void Awake()
        {
            base.Awake();
            instance = (T)this;
        }

        protected override void OnDestroy()
        {
            // The check keeps a newer instance registered when an older one is destroyed
            // afterwards.
            if (instance == this)
                instance = null;
            base.OnDestroy();
        }
    }

    public abstract class StaticSingelton<T> where T : StaticSingelton<T> { }
}
