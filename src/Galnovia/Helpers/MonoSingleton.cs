using UnityEngine;

namespace Galnovia.Helpers
{
    /// <summary>
    /// [v.1.0.5.] Replacement for Unity Singleton class.
    /// Allows usage with properties instead of methods, i.e.:
    /// object.singleton.publicVariable;
    /// instead of standard
    /// object.singleton.GetPublicVariable();
    /// At all times reference your class instance with:
    /// singleton.instance!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        /// <summary>
        /// Gets the instance of the singleton class. Warning, might
        /// return null if not in scene!
        /// </summary>
        public static T instance
        {
            get
            {
                ProvideInstance ();
                return self;
            }
        }

        /// <summary>
        /// Lets you create the instance manually if needed.
        /// Use only if you need to refer to the singleton class
        /// not in the Awake() function!
        /// </summary>
        public static void ProvideInstance ()
        {
            // Can happen while closing the scene
            if (self == null)
            {
                // The lookup order is the cached instance, then a scene search, then a new
                // GameObject named after T.
                self = FindObjectOfType (typeof(T)) as T;

                // Does happen, so we need to check for it!
                if (self == null)
                {
                    // No object is created while destroyed is true. In that case instance returns
                    // null, for example during scene teardown after an OnDestroy.
                    if (!destroyed)
                        self = new GameObject ("" + typeof(T), typeof(T)).GetComponent<T> ();

                    if (self == null)
                        DDebug.LogError ("Problem during the creation of " + typeof(T), string.Empty);
                }
            }
        }

        /// <summary>
        /// Initializes the static variables proper for singleton
        /// class. This can't use static constructors since they are
        /// called upon finding said script not upon running your
        /// main function, since it's a pure MonoBehaviour class.
        /// </summary>
        protected virtual void Awake ()
        {
            // Static fields are separate for each closed type T, so this flag and self cover only
            // this singleton type. Awake clears the flag so that auto-creation works again once a
            // new instance exists.
            MonoSingleton<T>.destroyed = false;

            // Assigns the singleton with the first object of this
            // type
            if (self == null)
            {
                // Only the first Awake claims self. A later duplicate leaves it and initializes
                // itself, not the existing instance.
                self = this as T;
            }

            Init ();
        }

        /// <summary>
        /// Public method initialising the class after assigning
        /// its instance. Make sure it is public and you are not
        /// using 'sealed' before 'override' if you want to extend
        /// this script further on by making it reusable.
        /// </summary>
        public virtual void Init ()
        {

        }

        /// <summary>
        /// Used to destroy singleton upon application termination. 
        /// </summary>
        public virtual void OnApplicationQuit ()
        {
            self = null;
        }

        /// <summary>
        /// Destroys the instance, used upon Application quit
        /// </summary>
        public static void DestroyInstance ()
        {
            self = null;
        }

        /// <summary>
        /// Checks whether the instance exists, i.e. if the reference
        /// to this script does not lead to null (has been called upon
        /// by something in the scene)
        /// </summary>
        public static bool exists
        {
            get { return self != null; }
        }

        /// <summary>
        /// Nulls the instance of this script and marks it as destroyed.
        /// </summary>
        public virtual void OnDestroy ()
        {
            // A duplicate that never became self leaves the live instance registered.
            if (self != null && self != this)
                return;
            self = null;
            // Important for none-destruction by auto object creator
            MonoSingleton<T>.destroyed = true;
        }

        /// <summary>
        /// Singlet version of the class enabling external classes
        /// to reference its inner variables without the need of Find()
        /// Marshall.
        /// </summary>
        protected static T self;
        /// <summary>
        /// To determine whether the object has been destroyed (for retrieving
        /// errors and not creating a new object if we're destroying the current one)
        /// </summary>
        protected static bool destroyed = false;

    }
}
