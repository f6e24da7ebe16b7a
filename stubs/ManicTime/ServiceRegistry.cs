// Stand-in for ManicTime's service registry: keeps what the plug-ins register.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Plugins;

namespace ManicTime
{
    /// <summary>Keeps each registered instance under its type, in the order registered.</summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<Type, object>> _instances = new List<KeyValuePair<Type, object>>();

        /// <summary>Registers an instance as a service of type <typeparamref name="T"/>.</summary>
        public void RegisterInstance<T>(T instance)
        {
            _instances.Add(new KeyValuePair<Type, object>(typeof(T), instance));
        }

        /// <summary>Returns the instances registered as services of type <typeparamref name="T"/>, in the order
        /// registered.</summary>
        public IEnumerable<T> GetAll<T>()
        {
            return _instances.Where(i => i.Key == typeof(T)).Select(i => (T)i.Value);
        }
    }
}
