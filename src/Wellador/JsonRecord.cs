/*
 * Holds records of type T deserialized from JSON text assets in asset bundles, keyed by the
 * top-level keys of each file. LoadAllRecordsFromFile and LoadRecordsFromFile fetch the file
 * through AssetBundleManager, parse it with SimpleJSON, keep the parsed tree per file name, and
 * deserialize only ids not yet stored. Getters return Option values, None when nothing matches. A
 * file already parsed is reused without a fetch, and its load promise resolves synchronously.
 */
using System.Collections.Generic;
using System.Linq;
using RSG;
using SimpleJSON;
using SafetyNet;

namespace Wellador
{
    public class JsonRecord<T>
    {
        /// <summary>
        /// Record by id; created lazily by the getters and loaders. Dispose sets it to null, and
        /// the next call recreates it empty.
        /// </summary>
        private Dictionary<string, T> _dataMap;
        /// <summary>
        /// Parsed JSON trees by file name, kept across Dispose, so reloading after Dispose parses
        /// records from memory without fetching the file again.
        /// </summary>
        private Dictionary<string, JSONNode> _cachedJsonAssets;

        public JsonRecord()
        {
            
        }
        
        /// <summary>
        /// Reads _dataMap directly, so a load or one of the Get methods must have created it first.
        /// </summary>
        public string[] GetLoadedRecordKeys()
        {
            var values = new string[_dataMap.Keys.Count];
            int i = 0;
            foreach(var key in _dataMap.Keys)
            {
                values[i] = key;
                i++;
            }

            return values;
        }

        public int GetRecordsCount()
        {
            return _dataMap.Keys.Count;
        }
        
        public Option<T> GetRecordById(string id)
        {
            if (_dataMap == null)
            {
                _dataMap = new Dictionary<string, T>();
                return Option<T>.None();
            }
            
            if(!_dataMap.ContainsKey(id))
            {
                return Option<T>.None();
            }
            
            return Option<T>.Some(_dataMap[id]);
        }
        
        /// <summary>
        /// Result order follows ids, and a repeated id adds the record once for each time it
        /// appears. None when the map was never created or no id matched.
        /// </summary>
        public Option<List<T>> GetRecordsByIds(string[] ids)
        {
            if (_dataMap == null)
            {
                _dataMap = new Dictionary<string, T>();
                return Option<List<T>>.None();
            }
            
            var returnList = new List<T>();
            foreach(var id in ids)
            {
                foreach(var key in _dataMap.Keys)
                {
                    if (id == key)
                    {
                        returnList.Add(_dataMap[id]);   
                    }
                }
            }
            
            if(returnList.Count <= 0)
            {
                return Option<List<T>>.None();
            }
            
            return Option<List<T>>.Some(returnList);
        }

        /// <summary>
        /// None rather than an empty list when no records are stored.
        /// </summary>
        public Option<List<T>> GetAllRecords()
        {
            if (_dataMap == null)
            {
                _dataMap = new Dictionary<string, T>();
                return Option<List<T>>.None();
            }
            
            var returnList = new List<T>();
            
            foreach(var key in _dataMap.Keys)
            {
                returnList.Add(_dataMap[key]);   
            }
            
            if(returnList.Count <= 0)
            {
                return Option<List<T>>.None();
            }
            
            return Option<List<T>>.Some(returnList);
        }
        
        public IPromise LoadAllRecordsFromFile(string bundleName, string jsonFileName, AssetBundleManager assetManager, bool cacheAssets = true)
        {
            if (_dataMap == null)
            {
                _dataMap = new Dictionary<string, T>();
            }

            if (_cachedJsonAssets == null)
            {
                _cachedJsonAssets = new Dictionary<string, JSONNode>();                
            }
            
            // Collects every top-level key of the file, then drops the ones already loaded, so
            // only new records are deserialized.
            System.Func<SimpleJSON.JSONNode, string[]> GetToLoadIds = (tParsed) =>
            {
                string[] values = new string[tParsed.Count];

                int i = 0;
                foreach (var key in tParsed.Keys)
                {
                    values[i] = key;
                    i++;
                }

                values = RemoveAlreadyCachedIds(values);
                
                return values;
            };
            
            var promise = new Promise();
            SimpleJSON.JSONNode parsed = null;
            
            //Check the cache first for the file
            if (_cachedJsonAssets.ContainsKey(jsonFileName))
            {
                parsed = _cachedJsonAssets[jsonFileName];
                
                var toLoadIds = GetToLoadIds(parsed);
                if(toLoadIds.Length > 0)
                    ParseTextAsset(parsed, toLoadIds, bundleName, jsonFileName);
                // This branch resolves before returning, unlike the fetch branch below.
                promise.Resolve();
            }
            else
            {
                assetManager.FetchAsset<UnityEngine.TextAsset>(bundleName, jsonFileName, cacheAssets).Then(
                    textAsset =>
                    {
                        Debug.Log("Successfully fetched the asset " + bundleName+": "+jsonFileName);
                        parsed = SimpleJSON.JSON.Parse(textAsset.text);
                        // Set rather than added: two loads of the same uncached file in flight
                        // before either completes both store it here.
                        _cachedJsonAssets[jsonFileName] = parsed;

                        var toLoadIds = GetToLoadIds(parsed);
                        if(toLoadIds.Length > 0)
                            ParseTextAsset(parsed, toLoadIds, bundleName, jsonFileName);
                        
                        promise.Resolve();
                    }).Catch(exception =>
                {
                    Debug.LogError("There was an error loading json records from " + bundleName + ": " + jsonFileName + ". Exception: " + exception);
                    promise.Reject(exception);
                });
            }
            
            return promise;
        }
        
        public Promise LoadRecordFromFile(string toLoadId, string bundleName, string jsonFileName, AssetBundleManager assetManager, bool cacheAssets = true)
        {
            var toLoadIds = new []{toLoadId};
            return LoadRecordsFromFile(toLoadIds, bundleName, jsonFileName, assetManager, cacheAssets);
        }
        
        public Promise LoadRecordsFromFile(string[] toLoadIds, string bundleName, string jsonFileName, AssetBundleManager assetManager, bool cacheAssets = true)
        {
            if (_dataMap == null)
            {
                _dataMap = new Dictionary<string, T>();
            }

            if (_cachedJsonAssets == null)
            {
                _cachedJsonAssets = new Dictionary<string, JSONNode>();                
            }
            
            var promise = new Promise();
            // Filtered before any fetch, so a request for ids that are all loaded resolves
            // immediately and never touches the asset manager.
            toLoadIds = RemoveAlreadyCachedIds(toLoadIds);

            if (toLoadIds.Length <= 0)
            {
                promise.Resolve();
                return promise;
            }

            SimpleJSON.JSONNode parsed = null;
            //Check the cache first for the file
            if (_cachedJsonAssets.ContainsKey(jsonFileName))
            {
                parsed = _cachedJsonAssets[jsonFileName];
                ParseTextAsset(parsed, toLoadIds, bundleName, jsonFileName);
                promise.Resolve();
            }
            else
            {
                assetManager.FetchAsset<UnityEngine.TextAsset>(bundleName, jsonFileName, cacheAssets).Then(
                    textAsset =>
                    {
                        parsed = SimpleJSON.JSON.Parse(textAsset.text);
                        // Set rather than added, for the same reason as in LoadAllRecordsFromFile:
                        // two fetches of one uncached file can both land here.
                        _cachedJsonAssets[jsonFileName] = parsed;

                        ParseTextAsset(parsed, toLoadIds, bundleName, jsonFileName);
                        promise.Resolve();
                    }).Catch(exception =>
                {
                    Debug.LogError("There was an error loading json records from " + bundleName + ": " + jsonFileName + ". Exception: " + exception);
                    promise.Reject(exception);
                });
            }
            
            return promise;
        }

        /// <summary>
        /// Keeps the input order and drops ids already stored in _dataMap.
        /// </summary>
        private string[] RemoveAlreadyCachedIds(string[] ids)
        {
            var returnList = new List<string>();
            foreach (var id in ids)
            {
                if (!_dataMap.ContainsKey(id))
                {
                    returnList.Add(id);
                }
            }
            
            return returnList.ToArray();
        }
        
        /// <summary>
        /// Checks each id against _dataMap again because another load may have stored it after the
        /// caller filtered, and Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void ParseTextAsset(JSONNode parsed, string[] toLoadIds, string bundleName, string jsonFileName)
        {
            foreach (var toLoadId in toLoadIds)
            {
                //Already cached!
                if (_dataMap.ContainsKey(toLoadId))
                {
                    continue;
                }
                
                var jsonpart = parsed[toLoadId];
                // SimpleJSON yields a node that compares equal to null for a missing key, so an id
                // absent from the file is logged and skipped while the rest still load.
                if (jsonpart == null)
                {
                    Debug.LogError("Could not load record " + toLoadId + " from " + bundleName + ": " + jsonFileName);
                    continue;
                }

                // The id is written into the node before deserializing, so a record type with an
                // id field receives its key.
                var record = JsonUtils.DeserializeJson<T>(jsonpart, toLoadId);
                _dataMap.Add(toLoadId, record);
            }
        }
        
        public void Dispose()
        {
            _dataMap = null;
        }
    }
}
