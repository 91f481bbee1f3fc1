// Stand-in for MvvmCross.Platform.Mvx (MvvmCross 5): the IoC container, with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Platform
{
    /// <summary>
    /// The app-wide IoC container. A singleton is handed out as registered; a type registered with
    /// RegisterType is built anew on each Resolve, through its constructor, with each parameter resolved.
    /// </summary>
    public static class Mvx
    {
        private static readonly object iLock = new object();
        private static readonly Dictionary<Type, Func<object>> iResolvers = new Dictionary<Type, Func<object>>();

        public static void RegisterSingleton<TInterface>(TInterface aInstance) where TInterface : class
        {
            Register(typeof(TInterface), () => aInstance);
        }

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Register(typeof(TInterface), () => IocConstruct(typeof(TType)));
        }

        public static bool CanResolve<T>() where T : class
        {
            lock (iLock)
            {
                return iResolvers.ContainsKey(typeof(T));
            }
        }

        public static T Resolve<T>() where T : class
        {
            if (!TryResolve(typeof(T), out var instance))
            {
                throw new InvalidOperationException("Nothing is registered for " + typeof(T).FullName);
            }
            return (T)instance;
        }

        public static T GetSingleton<T>() where T : class => Resolve<T>();

        public static bool TryResolve<T>(out T aInstance) where T : class
        {
            var found = TryResolve(typeof(T), out var instance);
            aInstance = (T)instance;
            return found;
        }

        /// <summary>
        /// Builds a type through the public constructor with the most parameters that can all be resolved.
        /// </summary>
        public static object IocConstruct(Type aType)
        {
            foreach (var ctor in aType.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var args = new object[parameters.Length];
                int i = 0;
                while (i < parameters.Length && TryResolve(parameters[i].ParameterType, out args[i]))
                {
                    i++;
                }
                if (i == parameters.Length)
                {
                    return ctor.Invoke(args);
                }
            }
            throw new InvalidOperationException("No constructor of " + aType.FullName + " can be resolved");
        }

        private static void Register(Type aType, Func<object> aResolver)
        {
            lock (iLock)
            {
                iResolvers[aType] = aResolver;
            }
        }

        private static bool TryResolve(Type aType, out object aInstance)
        {
            Func<object> resolver;
            lock (iLock)
            {
                iResolvers.TryGetValue(aType, out resolver);
            }
            aInstance = resolver?.Invoke();
            return resolver != null;
        }
    }
}
