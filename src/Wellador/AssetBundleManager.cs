/*
 * Loads asset bundles from the StreamingAssets folder, keeps them in a list looked up by bundle
 * name, and serves assets out of them asynchronously through RSG promises. A bundle's
 * LoadAssetBundle promise must have resolved before FetchAsset or FetchAssets can read from it,
 * and both reject when no bundle is loaded at all. A fetch walks the given bundle names in order,
 * picks the first bundle holding the asset, and loads it with LoadAssetAsync, settling the promise
 * when Unity's operation completes. Loaded objects go into an in-memory cache matched on bundle
 * name, requested asset name and type, which UnloadAllAssetBundles discards entirely.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SafetyNet;
using UnityEngine;
using RSG;

namespace Wellador
{
	/// <summary>
	/// Cache entry keyed by bundle name plus the requested asset name, so lookups use the same
	/// name the asset was fetched with; the cached object's type is matched on lookup.
	/// </summary>
	class CachedAsset
	{
		/// <summary>
		/// Name of the bundle the object came from, compared with AssetBundle.name when the cache
		/// is searched or a bundle's entries are removed.
		/// </summary>
		public string assetBundle;
		/// <summary>
		/// The asset name passed to the fetch, not the loaded object's own name.
		/// </summary>
		public string assetId;
		public UnityEngine.Object cachedObject;

		public CachedAsset(string assetBundle, string assetId, UnityEngine.Object cachedObject)
		{
			this.assetBundle = assetBundle;
			this.cachedObject = cachedObject;
			this.assetId = assetId;
		}

	}

	/// <summary>
	/// Owns the loaded-bundle list and the asset cache; every public fetch settles its promise
	/// either at once or from a Unity async-operation callback on a later frame.
	/// </summary>
	public class AssetBundleManager : MonoBehaviour
	{
		/// <summary>
		/// Searched linearly by AssetBundle.name; AddAssetBundle keeps names unique, so the first
		/// match is the only one.
		/// </summary>
		public List<AssetBundle> loadedAssetBundles;

		/// <summary>
		/// Stays null until the first fetch or cache add, and is set back to null by
		/// UnloadAllAssetBundles; every reader checks for null first.
		/// </summary>
		List<CachedAsset> _cachedAssets;

		/// <summary>
		/// Builds a new list on each read, holding one asset id per cache entry, so the same id
		/// appears twice when it was cached from two bundles or as two types; the list is empty
		/// when nothing is cached.
		/// </summary>
		public List<string> cachedAssetList
		{
			get
			{
				var returnList = new List<string>();
				if(_cachedAssets == null)
				{
					return returnList;
				}
				
				foreach(var cachedAsset in _cachedAssets)
				{
					returnList.Add(cachedAsset.assetId);
				}
				
				return returnList;
			}
		}

		public void UnloadAllAssetBundles()
		{
			// Passing true unloads every bundle Unity has loaded, including any not in this list,
			// and destroys the objects loaded from them, so the cache is dropped because its
			// objects are gone.
			AssetBundle.UnloadAllAssetBundles (true);
			loadedAssetBundles = new List<AssetBundle>();
			_cachedAssets = null;
		}

		public IPromise<T> FetchAsset<T>(string assetBundleName, string assetName, bool cacheAssets = true, bool errorOnNotFound = true) where T : UnityEngine.Object
		{
			var assetBundleNames = new string[]{assetBundleName};
			// Wraps the single name in an array so the multi-bundle overload does all the work.
			return FetchAsset<T>(assetBundleNames, assetName, cacheAssets, errorOnNotFound);
		}
		   
		public IPromise<T> FetchAsset<T>(string[] assetBundleNames, string assetName, bool cacheAssets, bool errorOnNotFound = true) where T : UnityEngine.Object
		{
			DebugOverlay.Log("AssetBundleManager: Fetching the asset for " + assetName, true, 2);

			Promise<T> promise = new Promise<T>();

			if (assetName == String.Empty)
			{
				DebugOverlay.LogError("AssetBundleManager: Received assetName as null!", true);
				promise.Reject(new Exception("AssetName should never be null!"));
				return promise;
			}
			
			if (_cachedAssets == null)
			{
				_cachedAssets = new List<CachedAsset>();
			}
			
			// This check comes before any cache lookup, so cached assets are not served while no
			// bundle is loaded, for example after UnloadAllAssetBundles.
			if (loadedAssetBundles == null || loadedAssetBundles.Count <= 0)
			{
				DebugOverlay.LogError("AssetBundleManager: loadedAssetBundles is null or is empty.", true);
				promise.Reject(new NullReferenceException());
				return promise;
			}

			string assetBundleToLoadFrom = null;
			// Bundles are tried in the given order and the first one containing the asset wins,
			// even if a later one has it cached. Example: with ["ui","common"], an asset present
			// in both and cached only from common is loaded again from ui.
			foreach(var assetBundleName in assetBundleNames)
			{
				// The type is part of the match, so an asset cached as one type is a miss when
				// requested as an unrelated type.
				var cachedAsset = GetFromCache(assetBundleName, assetName, typeof(T));
				if (cachedAsset != null)
				{
					promise.Resolve(cachedAsset.cachedObject as T);
					DebugOverlay.Log("AssetBundleManager: Cache HIT for "+assetName, true, 2);
					return promise;
				}
			
				if(HasAssetInBundle(assetBundleName, assetName))
				{
					assetBundleToLoadFrom = assetBundleName;
					break;
				}
			}

			if (assetBundleToLoadFrom == null)
			{
				var assetNotFoundMessage = "AssetBundleManager: Asset " + assetName + " is not found in assetBundle";
				DebugOverlay.LogError(assetNotFoundMessage, true);
				promise.Reject(new Exception(assetNotFoundMessage));
				return promise;
			}

			DebugOverlay.Log("AssetBundleManager: Getting asset bundle " + assetBundleToLoadFrom, true, 2);
			GetAssetBundle(loadedAssetBundles, assetBundleToLoadFrom).Match
			(
				assetBundle =>
				{
					
					DebugOverlay.Log("AssetBundleManager: Attempting to async load asset " + assetName, true, 2);
					
					// The request finishes on a later frame, so the promise is still pending when
					// this method returns.
					var asyncOp = assetBundle.LoadAssetAsync<T>(assetName);
					asyncOp.completed += (asyncOperation) =>
					                    	{
					                    		var assetRequest = asyncOperation as AssetBundleRequest;
					                    		if (assetRequest == null || assetRequest.asset == null)
					                    		{
					                    			DebugOverlay.LogError("AssetBundleManager: Was NOT able to fetch asset: " + assetName + " from "+assetBundleToLoadFrom, true);
					                    			// errorOnNotFound only covers a bundle that lists
					                    			// the asset but yields no object of type T; an asset
					                    			// missing from every bundle is always rejected
					                    			// above.
					                    			if(errorOnNotFound)
					                    			{
					                    				promise.Reject(new NullReferenceException());
					                    			}
					                    			else
					                    			{
					                    				promise.Resolve(null);
					                    			}
					                    		}
					                    		else
					                    		{
					                    			DebugOverlay.Log("AssetBundleManager: Was able to fetch asset: " + assetName, true, 2);
					                    			if (cacheAssets)
					                    			{
					                    				// Checked again because another fetch of the same
					                    				// asset may have finished and cached it while this
					                    				// load was in flight; skipping the add keeps one
					                    				// entry per bundle, name and type.
					                    				var cachedAsset = GetFromCache(assetBundle.name, assetName, typeof(T));
					                    				
					                    				if (cachedAsset == null)
					                    				{
					                    					DebugOverlay.Log("AssetBundleManager: Cache MISS for "+assetName+" in "+assetBundleToLoadFrom, true, 2);
					                    					AddToCache(assetBundle.name, assetName, assetRequest.asset);
					                    					DebugOverlay.Log("AssetBundleManager: Added "+assetName+" to the cache", true, 2);
					                    				}
					                    			}
					                    			
					                    			promise.Resolve(assetRequest.asset as T);
					                    		}
					                    	};
				},
				() =>
				{
					DebugOverlay.LogError("AssetBundleManager: AssetBundle is null for "+assetBundleToLoadFrom+". Are you sure it was loaded prior?", true);
				}
			);

			return promise;
		}


		public IPromise<T[]> FetchAssets<T>(string assetBundleName, string[] assetNames, bool cacheAssets = true, bool errorOnNotFound = true) where T : UnityEngine.Object
		{
			var assetBundleNames = new string[]{assetBundleName};
			// Wraps the single bundle name in an array and defers to the multi-bundle overload.
			return FetchAssets<T>(assetBundleNames, assetNames, cacheAssets, errorOnNotFound);
		}

		/// <summary>
		/// An asset not found in any bundle rejects the whole call when errorOnNotFound is set;
		/// otherwise it is logged and left out, so the result can be shorter than assetNames.
		/// </summary>
		public IPromise<T[]> FetchAssets<T>(string[] assetBundleNames, string[] assetNames, bool cacheAssets = true, bool errorOnNotFound = true) where T : UnityEngine.Object
		{
			DebugOverlay.Log("AssetBundleManager: Fetching assets with multiple bundleNames.", true, 2);
			
			var promise = new Promise<T[]>();
			
			// Rejects with a NullReferenceException when nothing is loaded, even for an empty
			// assetNames array.
			if (loadedAssetBundles == null || loadedAssetBundles.Count <= 0)
			{
				DebugOverlay.LogError("AssetBundleManager: loadedAssetBundle is null or empty.", true);
				promise.Reject(new NullReferenceException());
				return promise;
			}

			var promises = new List<IPromise<T>>();
			for(int i = 0; i < assetNames.Length; i++)
			{
				var assetName = assetNames[i];
				string assetBundleToLoadFrom = null;
				
				DebugOverlay.Log("AssetBundleManager: Processing "+assetName, true, 2);
				
				// A bundle that is not loaded rejects the whole call only when the search reaches
				// it. Example: with ["a","b"], b not loaded and the asset in a, the search stops
				// at a and nothing is rejected.
				foreach(var assetBundleName in assetBundleNames)
				{					
					if(!HasLoadedAssetBundle(assetBundleName))
					{
						var assetNotFoundMessage = "Asset bundle "+assetBundleName+ " not loaded yet.";
						
						DebugOverlay.LogError(assetNotFoundMessage, true);
						promise.Reject(new Exception(assetNotFoundMessage));
						return promise;
					}
					
					if(HasAssetInBundle(assetBundleName, assetName))
					{
						assetBundleToLoadFrom = assetBundleName;
						break;
					}
				}
					
				if(assetBundleToLoadFrom != null)
				{
					// FetchAsset searches again with just the chosen bundle and receives
					// errorOnNotFound, so an asset that loads as null becomes a null element when
					// that flag is false.
					var fetchedPromise = FetchAsset<T>(assetBundleToLoadFrom, assetName, cacheAssets, errorOnNotFound);
					if (fetchedPromise != null)
					{
						promises.Add(fetchedPromise);
					}
				}
				else
				{
					var assetNotFoundMessage = "AssetBundleManager: Asset " + assetName + " is not found in " + assetBundleToLoadFrom;
					DebugOverlay.LogError(assetNotFoundMessage, true);
					if (errorOnNotFound)
					{
						promise.Reject(new Exception(assetNotFoundMessage));
						return promise;
					}
					continue;
				}
			}

			// Results keep the order of the promises list, which follows assetNames minus any
			// skipped names; one rejection rejects the whole call.
			Promise<T>.All(promises.ToArray()).Then
			(
				(assets) =>
				{
					DebugOverlay.Log("AssetBundleManager: Done loading assets! Count is: "+assets.Count(), true, 2);
				
					//For debug only
					foreach(var asset in assets.ToArray())
					{
						if(asset == null) continue;
						
						DebugOverlay.Log("AssetBundleManager: Loaded asset: "+asset.name, true, 2);
					}

					promise.Resolve(assets.ToArray());
				}
			).Catch
			(
				exception =>
				{
					DebugOverlay.LogError("AssetBundleManager: Error in fetching assets: " + exception, true);
					// The original exception is only logged; callers always receive a
					// NullReferenceException.
					promise.Reject(new System.NullReferenceException());
				}
			);

			return promise;
		}
		
		/// <summary>
		/// The argument serves both as the file name under StreamingAssets and as the name checked
		/// against loaded bundles, so an already-loaded bundle resolves at once without reading the
		/// file.
		/// </summary>
		public IPromise<AssetBundle> LoadAssetBundle(string assetBundleToLoad)
		{
			var promise = new Promise<AssetBundle>();
			
			if(HasLoadedAssetBundle(assetBundleToLoad))
			{
				DebugOverlay.Log("Did not load "+assetBundleToLoad+" as it is already loaded.");
				GetAssetBundle(loadedAssetBundles, assetBundleToLoad).Match
				(
					(assetBundle) =>
					{
						promise.Resolve(assetBundle);
					},
					() =>
					{
						var exceptionMessage = "Could not get the asset bundle named "+assetBundleToLoad;
						DebugOverlay.LogError(exceptionMessage, true);
						promise.Reject(new Exception(exceptionMessage));
					}
				);
				return promise;
			}

			DebugOverlay.Log("Loading asset bundle: "+assetBundleToLoad);
			
			// Later lookups use the bundle's own AssetBundle.name, so they find this bundle under
			// the argument only when its file name and bundle name agree.
			var request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, assetBundleToLoad));

			request.completed += asyncOperation =>
			{
				var assetRequest = asyncOperation as AssetBundleCreateRequest;
				if (assetRequest == null || assetRequest.assetBundle == null)
				{
					DebugOverlay.LogError("Asset bundle promise rejecting");
					promise.Reject(new Exception(assetBundleToLoad + " could not be loaded! Are you sure this bundle exists?"));
				}
				else
				{
					Debug.Log("Asset bundle promise resolving "+assetBundleToLoad);
					// Registered before resolving, so callbacks on the promise can fetch from the
					// bundle immediately.
					AddAssetBundle(assetRequest.assetBundle);
					promise.Resolve(assetRequest.assetBundle);
				}
			};

			return promise;
		}

		/// <summary>
		/// Cache entries of the bundle are dropped only when objects are unloaded too; otherwise
		/// cached objects stay usable after the bundle is released.
		/// </summary>
		public void UnloadAssetBundle(string assetBundleToUnload, bool unloadAllObjects)
		{
			// Nothing happens when no bundle of that name is loaded.
			GetAssetBundle(loadedAssetBundles, assetBundleToUnload, true).MatchSome
			(
				assetBundle =>
				{
					if (unloadAllObjects && _cachedAssets != null)
					{
						// Entries are matched on bundle name, the same value AddToCache stored.
						_cachedAssets.RemoveAll(cachedAsset => cachedAsset.assetBundle == assetBundle.name);
					}

					loadedAssetBundles.Remove(assetBundle);
					// The bundle leaves the list before Unity unloads it, so lookups by this name
					// no longer find it.
					assetBundle.Unload(unloadAllObjects);		
				}
			);
		}

		public bool HasLoadedAssetBundle(string assetBundleName)
		{
			// An empty or never-created list means no bundle is loaded.
			if (loadedAssetBundles == null || loadedAssetBundles.Count <= 0)
			{
				return false;
			}

			foreach (var assetBundle in loadedAssetBundles)
			{
				if (assetBundle.name == assetBundleName)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasAssetInBundle(string assetBundleName, string assetName)
		{
			if (loadedAssetBundles == null)
			{
				return false;
			}
			
			var isInBundle = false;
			// The None branch logs even though silenceLoggers is true, so asking about an unloaded
			// bundle always produces an error message.
			GetAssetBundle(loadedAssetBundles, assetBundleName, true).Match
			(
				assetBundle =>
				{
					if (assetBundle.Contains(assetName))
					{
						isInBundle = true;
					}
				},
				() =>
				{
					DebugOverlay.LogError("Asset name "+assetName+" is not in bundle "+assetBundleName, true);
				}
			);
						
			return isInBundle;
		}

		/// <summary>
		/// Appends without checking for duplicates; FetchAsset calls GetFromCache first, so one
		/// bundle, name and type yields one entry.
		/// </summary>
		void AddToCache(string bundleName, string assetId, UnityEngine.Object objectToCache)
		{
			if (_cachedAssets == null)
			{
				_cachedAssets = new List<CachedAsset>();
			}

			if (objectToCache.name == "ebi_tempura")
			{
				Debug.Log("here");
			}
			
			_cachedAssets.Add(new CachedAsset(bundleName, assetId, objectToCache));
		}

		/// <summary>
		/// Returns the first matching entry or null. IsInstanceOfType lets a cached subclass
		/// satisfy a base-type request, for example a Texture2D entry for a Texture fetch.
		/// </summary>
		CachedAsset GetFromCache(string assetBundle, string assetId, Type assetType)
		{
			if (_cachedAssets == null)
			{
				return null;
			}

			foreach (var cachedAsset in _cachedAssets)
			{
				if (cachedAsset.assetBundle == assetBundle &&
				    cachedAsset.assetId == assetId &&
				    assetType.IsInstanceOfType(cachedAsset.cachedObject))
				{
					return cachedAsset;
				}
			}

			return null;
		}

		/// <summary>
		/// Ignores null and bundles whose name is already listed, so the list never holds two
		/// bundles with one name.
		/// </summary>
		void AddAssetBundle(AssetBundle assetBundle)
		{
			if (assetBundle == null)
			{
				DebugOverlay.LogError("Cannot load the loaded asset bundle", true);
				return;
			}
			
			if (loadedAssetBundles == null)
			{
				loadedAssetBundles = new List<AssetBundle>();
			}

			if (HasLoadedAssetBundle(assetBundle.name))
			{
				Debug.LogWarning("Has already loaded the asset bundle " + assetBundle.name);
				return;
			}

			loadedAssetBundles.Add(assetBundle);
		}


		/// <summary>
		/// The list parameter shadows the field of the same name; callers pass the field. Returns
		/// the first bundle whose name matches, otherwise None.
		/// </summary>
		Option<AssetBundle> GetAssetBundle(List<AssetBundle> loadedAssetBundles, string assetBundleName, bool silenceLoggers = true)
		{
			if (loadedAssetBundles == null)
			{
				DebugOverlay.LogError("AssetBundleManager: loadedAssetBundles is null!", true);
				return Option<AssetBundle>.None();
			}

			foreach (var assetBundle in loadedAssetBundles)
			{
				if (assetBundle.name == assetBundleName)
				{
					return Option<AssetBundle>.Some(assetBundle);
				}
			}

			// Only affects the log text below.
			if (assetBundleName == null)
			{
				assetBundleName = String.Empty;
			}

			// With the default of true this error is skipped, so it appears only when a caller
			// passes false.
			if (!silenceLoggers)
			{
				DebugOverlay.LogError("AssetBundleManager: Could not get the asset bundle " + assetBundleName, true);
			}

			return Option<AssetBundle>.None();
		}
	}
}
