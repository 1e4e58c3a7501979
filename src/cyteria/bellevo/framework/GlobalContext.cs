/*
 * Sets up the application's StrangeIoC context by binding the framework services, handing the
 * binder to the bootstrap object, and queuing StartCommand for the context's start event. A static
 * reference, set in mapBindings, gives code outside injection access to the binder through Get,
 * GetInstance and the NewInstance helpers.
 */
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    public class GlobalContext : MVCSContext
    {
        public GlobalContext(MonoBehaviour view) : base(view)
        {
        }

        public GlobalContext(MonoBehaviour view, ContextStartupFlags flags) : base(view, flags)
        {
        }
        /// <summary>
        /// Returns null until mapBindings has run.
        /// </summary>
        public static GlobalContext Get()
        {
            return _context;
        }

        public IInjector Injector
        {
            get { return injectionBinder.injector; }
        }

        /// <summary>
        /// Fills the injected members of an object that already exists.
        /// </summary>
        public object Inject(object target)
        {
            return injectionBinder.injector.Inject(target, false);
        }

        public T GetInstance<T>()
        {
            return injectionBinder.GetInstance<T>();
        }

        /// <summary>
        /// Checks for a binding first, so an unbound type yields default(T), which is null for
        /// reference types, instead of a failed lookup.
        /// </summary>
        public T GetNullableInstance<T>()
        {
            if (injectionBinder.GetBinding<T>() != null)
            {
                return injectionBinder.GetInstance<T>();
            }

            return default(T);
        }

        public T NewInstance<T>() where T : class, new()
        {
            T newObj = new T();

            if (newObj != null)
            {
                Injector.Inject(newObj);
            }

            return newObj;
        }

        /// <summary>
        /// Reuses a T that is already on the object or adds one, and injects it in both cases, so
        /// an existing component is injected again.
        /// </summary>
        public T NewInstanceMonoBehaviour<T>(GameObject objectForAddComponent) where T : Component, new()
        {
            T newComponent = objectForAddComponent.GetComponent<T>();

            if (newComponent == null)
            {
                newComponent = objectForAddComponent.AddComponent<T>();
            }

            Injector.Inject(newComponent);

            return newComponent;
        }

        /// <summary>
        /// Gets or adds a T on the context view without injecting it, and returns null when the
        /// context view is not a GameObject.
        /// </summary>
        private T NewInstanceMonoBehaviour<T>() where T : Component, new()
        {
            GameObject gameObject = GetContextView() as GameObject;

            if (gameObject == null)
            {
                return null;
            }

            T ret = gameObject.GetComponent<T>();

            if (ret == null)
            {
                ret = gameObject.AddComponent<T>();
            }

            return ret;
        }

        protected override void mapBindings()
        {
            _context = this;

            injectionBinder.Bind<IFileUtils>().To<DefaultFileUtils>().ToSingleton();
            injectionBinder.Bind<ILocalPrefs>().To<LocalPrefs>().ToSingleton();

            // These value bindings are built right now on the context view, while the ToSingleton
            // bindings are created when first requested.
            injectionBinder.Bind<CoroutineCreator>().ToValue(NewInstanceMonoBehaviour<CoroutineCreator>());
            injectionBinder.Bind<ILifeCycle>().ToValue(NewInstanceMonoBehaviour<LifeCycle>());
            injectionBinder.Bind<IGameStateManager>().To<GameStateManager>().ToSingleton();
            injectionBinder.Bind<IDisplayManager>().ToValue(NewInstance<DisplayManager>());
            injectionBinder.Bind<IBootStrap>().To<ClientBootStrap>().ToSingleton();
            injectionBinder.Bind<IViewManager>().ToValue(NewInstanceMonoBehaviour<ViewManager>());

            // Resolving the bootstrap here constructs ClientBootStrap, so everything it injects
            // must already be bound above; its MapBindings then receives the same binder.
            injectionBinder.GetInstance<IBootStrap>().MapBindings(injectionBinder);

            // Once unbinds the command after its first run.
            commandBinder.Bind(ContextEvent.START).To<StartCommand>().Once();
        }

        protected override void postBindings()
        {
            // The screen is recalculated before the base post-binding step runs.
            Singleton<DisplayManager>.Instance.RecalculateScreen(false);
            base.postBindings();
        }

        private static GlobalContext _context = null;

    }
}
