/*
 * Caches Addressables loads by key. Get hands out one shared container per key, and LoadAsync
 * starts the load on its first call, stores the task so later callers await that same task, and
 * keeps the result in asset. MultiAssetContainer loads a list of objects, either as one
 * sprite-sheet asset or as every asset matching the key. It then indexes them by object name so
 * Find can pick one by any of several candidate names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Cysharp.Threading.Tasks;

public class AssetContainer<T> {
   /// <summary>
   /// Static per closed type, so MultiAssetContainer&lt;T&gt; shares this dictionary with
   /// AssetContainer&lt;IList&lt;T&gt;&gt;.
   /// </summary>
   protected static Dictionary<string, AssetContainer<T>> containers = new Dictionary<string, AssetContainer<T>>();

   public static AssetContainer<T> Get(string _key) {
      containers.TryGetValue(_key, out var container);

      if (container == null) {
         container = new AssetContainer<T> {key = _key};
         containers.Add(_key, container);
      }

      return container;
   }

   protected string key;
   protected bool started;
   protected Task<T> task;
   public T asset;

   /// <summary>
   /// A non-null asset returns at once; otherwise the first caller creates the task and later
   /// callers await it instead of starting a second load.
   /// </summary>
   public virtual async UniTask<T> LoadAsync() {
      if (asset != null) {
         return asset;
      }

      if (task == null) {
         task = Addressables.LoadAssetAsync<T>(key).Task;
         asset = await task;

         return asset;
      }

      return await task;
   }
}

public class MultiAssetContainer<T> : AssetContainer<IList<T>> where T: Object {
   public static MultiAssetContainer<T> Get(string _key, AssetPackType _type = AssetPackType.SpriteSheet) {
      containers.TryGetValue(_key, out var _container);
      var container = (MultiAssetContainer<T>)_container;

      if (container == null) {
         container = new MultiAssetContainer<T> {key = _key, type = _type};
         containers.Add(_key, container);
      }

      return container;
   }

   private AssetPackType type;
   private Dictionary<string, T> subAssets;

   public override async UniTask<IList<T>> LoadAsync() {
      if (asset != null) {
         return asset;
      }

      if (task == null) {
         switch (type) {
            case AssetPackType.SpriteSheet:
               task = Addressables.LoadAssetAsync<IList<T>>(key).Task;
               break;
            case AssetPackType.Folder:
               // Folder mode loads every asset matching the key, with no per-asset callback.
               task = Addressables.LoadAssetsAsync<T>(key, (System.Action<T>)null).Task;
               break;
            default :
               break;
         }
      }

      asset = await task;

      // The name index is built once; when two assets share a name, the later one in the list
      // wins.
      if (subAssets == null) {
         subAssets = new Dictionary<string, T>();

         for (int sx = 0; sx < asset.Count; sx++) {
            subAssets[asset[sx].name] = asset[sx];
         }
      }

      return asset;
   }

   /// <summary>
   /// Keys are tried in the order given and the first name found wins; with no match it returns
   /// null.
   /// </summary>
   public T Find(params string[] keys) {
      for (int i = 0; i < keys.Length; i++) {
         if (subAssets.TryGetValue(keys[i], out var result)) {
            return result;
         }
      }

      return default;
   }
}
