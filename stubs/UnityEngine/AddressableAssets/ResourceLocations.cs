// Stand-in for Addressables' UnityEngine.ResourceManagement.ResourceLocations: where an asset is found.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>
    /// Declares only three members, while Addressables' IResourceLocation also has ProviderId,
    /// Dependencies and Data, among others.
    /// </summary>
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }

    public class ResourceLocationBase : IResourceLocation
    {
        public ResourceLocationBase(string name, string id, string providerId, Type t, params IResourceLocation[] dependencies)
        {
            PrimaryKey = name;
            InternalId = id;
            ProviderId = providerId;
            ResourceType = t;
            Dependencies = new List<IResourceLocation>(dependencies ?? new IResourceLocation[0]);
        }

        public string InternalId { get; }
        public string ProviderId { get; }
        public IList<IResourceLocation> Dependencies { get; }
        public string PrimaryKey { get; set; }
        public Type ResourceType { get; }

        public override string ToString() => InternalId;
    }
}
