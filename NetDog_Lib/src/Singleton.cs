/*
 * Gives one shared instance per type T, created by the nested class's static initializer the first
 * time Instance is read and reused afterwards.
 */
namespace NetDog_Lib
{
    public static class Singleton<T> where T : new()
    {
        public static T Instance
        {
            get { return Nested.instance; }
        }

        private class Nested
        {
            /// <summary>
            /// With an explicit static constructor, the field is not initialized before Nested is
            /// first used.
            /// </summary>
            static Nested() {}
            internal static readonly T instance = new T();
        }
    }
}
