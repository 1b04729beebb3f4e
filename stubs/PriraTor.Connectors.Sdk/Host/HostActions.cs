// Stand-in for the host's action registry: resolves a registered interface through its factory.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Host
{
    public class HostActions : IConnectorActions
    {
        readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface
        {
            _factories[typeof(TInterface)] = () => factory();
        }

        public TInterface Resolve<TInterface>()
        {
            return (TInterface)_factories[typeof(TInterface)]();
        }
    }
}
