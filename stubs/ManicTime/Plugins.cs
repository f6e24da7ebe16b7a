// Stand-in for ManicTime's SDK (Finkit.ManicTime.Shared.Plugins), written from the plug-in's calls.
using System;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host constructs with its <see cref="IServiceRegistry"/>.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    /// <summary>The host's registry, in which a plug-in registers its services.</summary>
    public interface IServiceRegistry
    {
        /// <summary>Registers an instance as a service of type <typeparamref name="T"/>.</summary>
        void RegisterInstance<T>(T instance);
    }
}
