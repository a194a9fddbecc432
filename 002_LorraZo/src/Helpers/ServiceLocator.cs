using System;
using System.Collections.Generic;

namespace LorraZo.Helpers
{
    /// <summary>
    /// Keeps one shared instance per contract, created on the first Resolve.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        readonly Dictionary<Type, Lazy<object>> registrations = new Dictionary<Type, Lazy<object>>();

        public void Add<TContract, TImpl>() where TImpl : TContract, new()
        {
            registrations[typeof(TContract)] = new Lazy<object>(() => new TImpl());
        }

        public T Resolve<T>()
        {
            return (T)registrations[typeof(T)].Value;
        }
    }
}
