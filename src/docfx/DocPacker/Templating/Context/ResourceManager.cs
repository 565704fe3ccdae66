/*
 * Hands out one shared StringResource per layout name, creating it on first request; ToLiquid
 * returns the manager itself so templates can reach it.
 */
using System.Collections.Concurrent;

using DocPacker.Utility;

using DotLiquid;

namespace DocPacker.Templating.Context
{
    public class ResourceManager : ILiquidizable
    {
        private ConcurrentDictionary<string, StringResource> _strResources = new ConcurrentDictionary<string, StringResource>();

        public ResourceManager()
        {
        }

        public StringResource GetStringResource(string layout)
        {
            ValidationHelper.NotEmpty(layout);
            // Under contention GetOrAdd may run the factory more than once, but only one instance
            // is stored and every caller for that layout gets it.
            return _strResources.GetOrAdd(layout, l => new StringResource());
        }

        public object ToLiquid()
        {
            return this;
        }
    }
}
