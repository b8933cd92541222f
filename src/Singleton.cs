/*
 * Lazily creates one T per Singleton<T> object on first read of Instanz, and lets that object
 * convert implicitly to T, yielding that same instance.
 */
namespace Zalvalin.Basics
{
    #region using directives


    #endregion
    
    //Das gängige Munster für Singleton-Klassen
    public class Singleton<T> where T : new()
    {
        protected T _instanz;

        public T Instanz
        {
            get
            {
                if (_instanz == null)
                {
                    _instanz = new T();
                }
                return _instanz;
            }
        }

        public static implicit operator T(Singleton<T> o)
        {
            return o.Instanz;
        }
    }
}
