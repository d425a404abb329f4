/*
 * An Addressables provider that loads an asset from the first asset bundle among the location's
 * dependencies. Provide starts a new InternalOp for each request. Start finds the bundle and
 * begins LoadAssetAsync. ActionComplete checks the asset's type, runs any TextAsset through
 * StringCipher.Decrypt and FS.Unzip into a new TextAsset, and then completes the handle with the
 * result or an exception. ProgressCallback reports the pending request's progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.Util;
using AssetBundleResource = UnityEngine.ResourceManagement.ResourceProviders.AssetBundleResource;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
	[System.ComponentModel.DisplayName("Encrypted Asset Provider")]
	public class EncryptedAssetProvider : ResourceProviderBase
	{
		internal class InternalOp
		{
			AssetBundleRequest m_RequestOperation;
			ProvideHandle m_ProvideHandle;

			/// <summary>
			/// Only the first IAssetBundleResource is used. Later ones still have GetAssetBundle
			/// called, but their bundles are ignored. Returns null for a null or empty list, or
			/// when no entry is a bundle resource.
			/// </summary>
			internal static AssetBundle LoadBundleFromDependecies(IList<object> results)
			{
				if (results == null || results.Count == 0) return null;

				AssetBundle bundle = null;
				bool firstBundle = true;
				for (int i = 0; i < results.Count; i++)
				{
					var assetBundleResource = results[i] as IAssetBundleResource;
					if (assetBundleResource != null)
					{
						AssetBundle bnd = assetBundleResource.GetAssetBundle();
						if (firstBundle) bundle = bnd;
						firstBundle = false;
					}
				}

				return bundle;
			}

			public void Start(ProvideHandle provideHandle)
			{
				provideHandle.SetProgressCallback(ProgressCallback);
				m_ProvideHandle = provideHandle;
				// Clearing the request makes ProgressCallback report 0 until a load has begun.
				m_RequestOperation = null;

				var dependencies = new List<object>();
				m_ProvideHandle.GetDependencies(dependencies);
				var bundleResource = LoadBundleFromDependecies(dependencies);

				// With no bundle, the handle fails at once and no load request is made.
				if (bundleResource == null)
				{
					m_ProvideHandle.Complete<AssetBundle>(null, false,
						new Exception($"Unable to load dependent bundle from location {m_ProvideHandle.Location}"));
					return;
				}

				// TransformInternalId maps the location to the name looked up inside the bundle.
				string assetName = m_ProvideHandle.ResourceManager.TransformInternalId(m_ProvideHandle.Location);
				m_RequestOperation = bundleResource.LoadAssetAsync(assetName, m_ProvideHandle.Type);
				m_RequestOperation.completed += ActionComplete;
			}

			void ActionComplete(UnityEngine.AsyncOperation obj)
			{
				object result = null;
				// The result stays null when nothing loaded or the asset is not assignable to the
				// requested type, and completion then fails.
				if (m_RequestOperation.asset != null && m_ProvideHandle.Type.IsAssignableFrom(m_RequestOperation.asset.GetType()))
					result = m_RequestOperation.asset;

				var textAsset = result as TextAsset;
				if (textAsset != null)
				{
					// The bytes are decrypted before they are unzipped, and the output replaces
					// the loaded asset as a new TextAsset.
					var decryptedBytes = StringCipher.Decrypt(textAsset.bytes, "YOUR_CIPHER_KEY");
					var unzippedBytes = FS.Unzip(decryptedBytes);
					result = new TextAsset(unzippedBytes);
				}

				// Both the success flag and the exception come from whether result is null.
				m_ProvideHandle.Complete(result, result != null,
					result == null
						? new Exception(string.Format("Unable to load asset of type {0} from location {1}.",
							m_ProvideHandle.Type, m_ProvideHandle.Location))
						: null);
			}

			/// <summary>
			/// Callback to retrieve the request progress.
			/// </summary>
			/// <returns>0.0f if the request has not been started or the progress value of the underlying request.</returns>
			public float ProgressCallback() => m_RequestOperation?.progress ?? 0;
		}

		/// <inheritdoc />
		public override void Provide(ProvideHandle provideHandle)
		{
			new InternalOp().Start(provideHandle);
		}
	}
}
