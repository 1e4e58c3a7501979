namespace cyteria.bellevo.framework
{
    /// <summary>
    /// One shared instance per type, made on first use and injected through the global context
    /// when there is one. An instance made with new (for a binding) becomes the shared one if none
    /// exists yet.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;

        private static readonly object _lock = new object();

        protected Singleton()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = this as T;
                }
            }
        }

        public static T Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                T created;

                lock (_lock)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    created = new T();
                    _instance = created;
                }

                GlobalContext context = GlobalContext.Get();

                if (context != null)
                {
                    context.Inject(created);
                }

                return created;
            }
        }

        /// <summary>
        /// Drops the shared instance, so the next Instance makes a new one.
        /// </summary>
        public virtual void Shutdown()
        {
            lock (_lock)
            {
                if (_instance == this)
                {
                    _instance = null;
                }
            }
        }
    }
}
