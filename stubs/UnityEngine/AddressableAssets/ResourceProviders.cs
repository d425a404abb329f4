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
        public virtual string ProviderId => GetType().FullName;

        public abstract void Provide(ProvideHandle provideHandle);

        public virtual void Release(IResourceLocation location, object asset)
        {
        }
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

        public AssetBundleResource(AssetBundle bundle)
        {
            this.bundle = bundle;
        }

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

namespace UnityEngine.ResourceManagement.Exceptions
{
    public class OperationException : Exception
    {
        public OperationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.Util
{
    // Only here so that the namespace exists for the callers' using directives.
    public static class ResourceManagerConfig
    {
        public static bool IsPathRemote(string path) => path != null && path.StartsWith("http", StringComparison.Ordinal);
    }
}
