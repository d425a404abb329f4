// Stand-in for Addressables' UnityEngine.AddressableAssets.Addressables: loads by key from files under UnityPlayer.AssetsPath.
// NodeCanvas graphs (and lists of them) under key K come from the graph files under Assets/K (stubs/NodeCanvas/GraphLoader.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    // Where assets come from (every handle completes on the next frame, but an asset reference's asset loaded before at once):
    // - TextAsset under key K: the file <AssetsPath>/K; a missing file fails the handle.
    // - GameObject under key K: the prefab data file <AssetsPath>/Prefabs/K.json read by UnityPlayer.LoadPrefab;
    //   with no file, a blank template placeholder named K (in no scene, like a prefab) (a warning once per key).
    // - a label L (LoadAssetsAsync, LoadResourceLocationsAsync): every prefab file under <AssetsPath>/Prefabs/L/,
    //   with primary key its path under Prefabs/ without ".json" (none: an empty list).
    // - IList<AnimationClip> under key K: the clips of the data file Assets/K.json (stubs/UnityEngine/Animation/AnimationData.cs).
    // - IList<Sprite> under key K (a sprite sheet), or the sprites of a folder K (LoadAssetsAsync<Sprite>): a blank
    //   placeholder sprite for each name that the data file Assets/K.json lists ({ "sprites": [ "name", ... ] }; none: an empty list).
    // - any other type: a blank placeholder of that type named K; a list type: an empty list.
    // Loaded assets are cached per key and type.
    public static class Addressables
    {
        static readonly Dictionary<(string, Type), object> cache = new Dictionary<(string, Type), object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyString(key);
            return AsyncOperationHandle<TObject>.Start($"LoadAssetAsync<{typeof(TObject).Name}>({k})", () => (TObject)Load(k, typeof(TObject)));
        }

        // An asset reference's asset loaded before is handed out at once, as Addressables gives back its completed operation.
        internal static bool TryGetLoaded<TObject>(object key, out AsyncOperationHandle<TObject> handle)
        {
            bool loaded = cache.TryGetValue((KeyString(key), typeof(TObject)), out var asset) && !(asset is Object obj && obj == null);
            handle = loaded ? AsyncOperationHandle<TObject>.FromResult((TObject)asset) : default;
            return loaded;
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location)
        {
            return AsyncOperationHandle<TObject>.Start($"LoadAssetAsync<{typeof(TObject).Name}>({location.PrimaryKey})", () => (TObject)LoadLocation(location, typeof(TObject)));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback, bool releaseDependenciesOnFailure = true)
        {
            string k = KeyString(key);
            return AsyncOperationHandle<IList<TObject>>.Start($"LoadAssetsAsync<{typeof(TObject).Name}>({k})", () => LoadAll(Locate(k, typeof(TObject)), callback));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback, bool releaseDependenciesOnFailure = true)
        {
            return AsyncOperationHandle<IList<TObject>>.Start($"LoadAssetsAsync<{typeof(TObject).Name}>({locations.Count} locations)", () => LoadAll(locations, callback));
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            string k = KeyString(key);
            return AsyncOperationHandle<IList<IResourceLocation>>.Start($"LoadResourceLocationsAsync({k})", () => Locate(k, type));
        }

        static string KeyString(object key)
        {
            if (key is AssetReference reference)
                key = reference.RuntimeKey;
            if (key is IResourceLocation location)
                return location.PrimaryKey;
            return key?.ToString() ?? throw new InvalidKeyException("null key");
        }

        static IList<TObject> LoadAll<TObject>(IList<IResourceLocation> locations, Action<TObject> callback)
        {
            var result = new List<TObject>(locations.Count);
            foreach (var location in locations)
            {
                var asset = (TObject)LoadLocation(location, typeof(TObject));
                result.Add(asset);
                callback?.Invoke(asset);
            }
            return result;
        }

        static object LoadLocation(IResourceLocation location, Type requested)
        {
            Type type = location.ResourceType != null && requested.IsAssignableFrom(location.ResourceType) ? location.ResourceType : requested;
            return Load(location.PrimaryKey, type);
        }

        static string PrefabPath(string key) => Path.Combine(UnityPlayer.AssetsPath ?? "", "Prefabs", key + ".json");
        static string FilePath(string key) => Path.Combine(UnityPlayer.AssetsPath ?? "", key);

        // The locations of a key: its own prefab or text file, the sprites its data file lists, and every prefab file under Prefabs/<key>/.
        static IList<IResourceLocation> Locate(string key, Type type)
        {
            var result = new List<IResourceLocation>();
            bool wantsPrefab = type == null || type.IsAssignableFrom(typeof(GameObject));
            bool wantsText = type == null || type.IsAssignableFrom(typeof(TextAsset));
            if (wantsPrefab && File.Exists(PrefabPath(key)))
                result.Add(new ResourceLocationBase(key, PrefabPath(key), "PrefabProvider", typeof(GameObject)));
            else if (wantsText && File.Exists(FilePath(key)))
                result.Add(new ResourceLocationBase(key, FilePath(key), "TextDataProvider", typeof(TextAsset)));
            if (type == typeof(Sprite))
                foreach (var sprite in LoadSpriteSheet(key))
                    result.Add(new ResourceLocationBase(sprite.name, FilePath(key + ".json"), "SpriteProvider", typeof(Sprite)));
            string prefabs = Path.Combine(UnityPlayer.AssetsPath ?? "", "Prefabs");
            string folder = Path.Combine(prefabs, key);
            if (wantsPrefab && Directory.Exists(folder))
            {
                var files = Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    string primaryKey = Path.GetRelativePath(prefabs, file).Replace('\\', '/');
                    primaryKey = primaryKey.Substring(0, primaryKey.Length - ".json".Length);
                    result.Add(new ResourceLocationBase(primaryKey, file, "PrefabProvider", typeof(GameObject)));
                }
            }
            return result;
        }

        internal static object Load(string key, Type type)
        {
            if (cache.TryGetValue((key, type), out var cached) && !(cached is Object obj && obj == null))
                return cached;
            var asset = Create(key, type);
            cache[(key, type)] = asset;
            return asset;
        }

        static object Create(string key, Type type)
        {
            if (type == typeof(TextAsset))
                return LoadText(key);
            if (type == typeof(GameObject))
                return LoadGameObject(key);
            if (type == typeof(Object) || type == typeof(object))
            {
                if (!File.Exists(PrefabPath(key)) && File.Exists(FilePath(key)))
                    return Load(key, typeof(TextAsset));
                return Load(key, typeof(GameObject));
            }
            if (typeof(Component).IsAssignableFrom(type))
                return ((GameObject)Load(key, typeof(GameObject))).GetComponent(type);
            if (typeof(NodeCanvas.Framework.Graph).IsAssignableFrom(type))
                return NodeCanvas.Framework.Graph.Load(key + ".json", type);
            if (type.IsGenericType && typeof(NodeCanvas.Framework.Graph).IsAssignableFrom(type.GetGenericArguments()[0]))
                return typeof(NodeCanvas.Framework.Graph).GetMethod("LoadAll").MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { key });
            if (type == typeof(IList<AnimationClip>))
                return AnimationData.LoadClips(key);
            if (type == typeof(IList<Sprite>))
                return LoadSpriteSheet(key);
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericArguments().Length == 1 && type.IsAssignableFrom(typeof(List<>).MakeGenericType(type.GetGenericArguments())))
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
            return Placeholder(key, type);
        }

        static TextAsset LoadText(string key)
        {
            string path = FilePath(key);
            if (!File.Exists(path))
                throw new InvalidKeyException($"no file {path} for the TextAsset key {key}");
            return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(key) };
        }

        static IList<Sprite> LoadSpriteSheet(string key)
        {
            var sprites = new List<Sprite>();
            string path = FilePath(key + ".json");
            if (File.Exists(path))
                foreach (var name in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path))["sprites"] ?? new Newtonsoft.Json.Linq.JArray())
                    sprites.Add((Sprite)Placeholder((string)name, typeof(Sprite)));
            return sprites;
        }

        static GameObject LoadGameObject(string key)
        {
            string path = PrefabPath(key);
            if (File.Exists(path))
                return UnityPlayer.LoadPrefab(path);
            Debug.LogWarning($"Addressables: no prefab file {path}; using a blank GameObject for {key}");
            return new GameObject(key, true, null);
        }

        static object Placeholder(string key, Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidKeyException($"cannot make a placeholder of type {type} for key {key}");
            object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                asset = ScriptableObject.CreateInstance(type);
            else
                asset = ObjectCloner.New(type);
            if (asset is Object obj)
                obj.name = key;
            return asset;
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(string message) : base(message)
        {
        }
    }
}
