using System;

namespace Ralbevel.ClassFactory2
{
    /// <summary>
    /// Base of the wrappers around a COM object. The object is created from the creatable class of
    /// its interop assembly: for a COM class the runtime activates the registered COM server, for a
    /// plain class it constructs that class.
    /// </summary>
    public abstract class ComObject
    {
        protected ComObject()
        {
        }

        /// <summary>
        /// Creates an object of the creatable class and returns it as the interface the wrapper uses.
        /// </summary>
        protected static TInterface CreateComObject<TInterface>(Type creatableClass) where TInterface : class
        {
            return (TInterface)new ClassFactory(creatableClass).CreateInstance();
        }

        /// <summary>
        /// Creates objects of one creatable class.
        /// </summary>
        public sealed class ClassFactory
        {
            private readonly Type creatableClass;

            public ClassFactory(Type creatableClass)
            {
                this.creatableClass = creatableClass ?? throw new ArgumentNullException(nameof(creatableClass));
            }

            public object CreateInstance()
            {
                return Activator.CreateInstance(creatableClass);
            }
        }
    }
}
