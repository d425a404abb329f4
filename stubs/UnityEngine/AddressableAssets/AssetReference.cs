// Stand-in for Addressables' AssetReference types: a serialized key (m_AssetGUID) loaded through Addressables.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        protected internal string m_AssetGUID = "";

        [SerializeField]
        string m_SubObjectName;

        AsyncOperationHandle m_Operation;

        public AssetReference()
        {
        }

        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : $"{m_AssetGUID}[{m_SubObjectName}]";
        public virtual string AssetGUID => m_AssetGUID;
        public virtual object Asset => m_Operation.IsValid() ? m_Operation.Result : null;
        public bool IsDone => m_Operation.IsDone;
        public AsyncOperationHandle OperationHandle => m_Operation;

        // A second load while one is under way or done gives back the same handle.
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            // Addressables instead logs an error and returns a default handle when an
            // AssetReference is loaded again while its handle is valid.
            if (m_Operation.IsValid())
                return m_Operation.Convert<TObject>();
            var handle = Addressables.TryGetLoaded<TObject>(RuntimeKey, out var loaded) ? loaded : Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = handle;
            return handle;
        }

        public override string ToString() => $"[{m_AssetGUID}]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT()
        {
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject()
        {
        }
    }
}
