// Replacement for TinyIoC (single-file container; no package of it is served here): the members Synotec calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type) : base("Unable to resolve type: " + type.FullName) { }

        public TinyIoCResolutionException(Type type, Exception innerException) : base("Unable to resolve type: " + type.FullName, innerException) { }
    }

    /// <summary>
    /// Registered instances are singletons; an unregistered concrete class is built through its
    /// greediest constructor whose parameters can all be resolved.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>
        /// TinyIoC's Register returns RegisterOptions, through which a registration can be made
        /// multi-instance or otherwise configured; here it returns nothing, and the instance is
        /// held as the only one for its type.
        /// </summary>
        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (_instances)
                _instances[typeof(RegisterType)] = instance;
        }

        public bool CanResolve<ResolveType>() where ResolveType : class => CanResolve(typeof(ResolveType));

        public bool CanResolve(Type type)
        {
            lock (_instances)
                if (_instances.ContainsKey(type))
                    return true;
            return type.IsClass && !type.IsAbstract && type != typeof(string) && type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class => (ResolveType)Resolve(typeof(ResolveType));

        public object Resolve(Type type)
        {
            lock (_instances)
                if (_instances.TryGetValue(type, out var instance))
                    return instance;
            if (!type.IsClass || type.IsAbstract || type == typeof(string))
                throw new TinyIoCResolutionException(type);
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (ctor == null)
                throw new TinyIoCResolutionException(type);
            try
            {
                return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            }
            catch (Exception ex)
            {
                throw new TinyIoCResolutionException(type, ex);
            }
        }
    }
}
