// Stand-in for Addressables' resource providers (UnityEngine.ResourceManagement.ResourceProviders), plain: enough for a custom provider to compile and run.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    internal class ProvideOperation
    {
        public ResourceManager ResourceManager;
        public IResourceLocation Location;
        public Type Type;
        public IList<object> Dependencies;
        public Func<float> Progress;
        public Action<object, bool, Exception> OnComplete;
    }

    public struct ProvideHandle
    {
        readonly ProvideOperation op;

        internal ProvideHandle(ProvideOperation op)
        {
            this.op = op;
        }

        public IResourceLocation Location => op.Location;
        public Type Type => op.Type;
        public ResourceManager ResourceManager => op.ResourceManager;

        public void GetDependencies(IList<object> list)
        {
            list.Clear();
            if (op.Dependencies != null)
                foreach (var dependency in op.Dependencies)
                    list.Add(dependency);
        }

        public void SetProgressCallback(Func<float> callback)
        {
            op.Progress = callback;
        }

        public void Complete<T>(T result, bool status, Exception exception)
        {
            op.OnComplete?.Invoke(result, status, exception);
        }
    }

    public abstract class ResourceProviderBase
    {
        public abstract void Provide(ProvideHandle provideHandle);
    }

    public interface IAssetBundleResource
    {
        AssetBundle GetAssetBundle();
    }

    public class AssetBundleResource : IAssetBundleResource
    {
        AssetBundle bundle;

        public AssetBundleResource()
        {
        }

        /// <summary>
        /// This always returns null here, because nothing assigns the bundle; Addressables'
        /// AssetBundleResource returns the bundle it has loaded.
        /// </summary>
        public AssetBundle GetAssetBundle() => bundle;
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        public Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public string TransformInternalId(IResourceLocation location)
        {
            return InternalIdTransformFunc != null ? InternalIdTransformFunc(location) : location.InternalId;
        }
    }
}

// Only here so that the namespaces exist for the callers' using directives.
namespace UnityEngine.ResourceManagement.Exceptions
{
    /// <summary>
    /// This class has only the parameterless constructor, while the real OperationException also
    /// takes a message.
    /// </summary>
    public class OperationException : Exception
    {
    }
}

namespace UnityEngine.ResourceManagement.Util
{
    public static class ResourceManagerConfig
    {
    }
}
