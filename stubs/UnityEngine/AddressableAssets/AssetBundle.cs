// Stand-in for Unity's UnityEngine.AssetBundle and AssetBundleRequest, plain: a bundle holds no assets; a request completes on the next frame with none.
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest();
            Action complete = null;
            complete = () =>
            {
                UnityPlayer.OnUpdate -= complete;
                request.Complete();
            };
            UnityPlayer.OnUpdate += complete;
            return request;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
