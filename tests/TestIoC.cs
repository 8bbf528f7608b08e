using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace Telvoro.TubeBox.Tests
{
    /// <summary>
    /// Points IoC at a fresh event aggregator and the given instances, as the program's start
    /// registers its singletons.
    /// </summary>
    public static class TestIoC
    {
        /// <summary>
        /// Each instance is found by its own type and by each of its interfaces.
        /// </summary>
        public static EventAggregator Reset(params object[] instances)
        {
            var eventAggregator = new EventAggregator();
            var registry = new Dictionary<Type, object>();
            registry[typeof(IEventAggregator)] = eventAggregator;
            foreach (object instance in instances)
            {
                registry[instance.GetType()] = instance;
                foreach (Type type in instance.GetType().GetInterfaces())
                {
                    registry[type] = instance;
                }
            }
            IoC.GetInstance = (type, key) => registry[type];
            return eventAggregator;
        }
    }
}
