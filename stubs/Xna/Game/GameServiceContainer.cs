// Stand-in for XNA 3.1 GameServiceContainer: services kept by type.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));
            if (!type.IsInstanceOfType(provider))
                throw new ArgumentException("The provider does not implement the service type.", nameof(provider));
            lock (services)
            {
                if (services.ContainsKey(type))
                    throw new ArgumentException("A service of this type is already present.", nameof(type));
                services.Add(type, provider);
            }
        }

        public void RemoveService(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            lock (services)
                services.Remove(type);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));
            lock (services)
                return services.TryGetValue(serviceType, out object provider) ? provider : null;
        }
    }
}
