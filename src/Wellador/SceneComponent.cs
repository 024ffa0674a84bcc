/*
 * Passes data into a scene and reports when the scene closes. SceneParameters wraps any object,
 * such as an anonymous-type instance, and reads its public properties by name through reflection.
 * SceneComponent subclasses receive it in ReceiveSceneParameters and pull typed values out with
 * GetSceneParameter. A callback registered with SetToCallOnClosed fires from OnDestroy, and
 * BundleLoadingParameters groups an asset manager with bundle names to load and unload.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wellador
{
	public class SceneParameters
	{
		private object _anonymousParameters;

		public SceneParameters(object anonymousParameters)
		{
			_anonymousParameters = anonymousParameters;
		}

		/// <summary>
		/// Only properties are read, which suits anonymous types. A missing object, a missing
		/// property or a null value all give None, and a value of another type throws on the cast.
		/// </summary>
		public SafetyNet.Option<T> GetParameterValue<T>(string propertyName)
		{
			System.Type anonType = _anonymousParameters == null ? null : _anonymousParameters.GetType();

			if(anonType==null)
			{
				return SafetyNet.Option<T>.None();
			}

			System.Reflection.PropertyInfo propInfo = anonType.GetProperty(propertyName);

			if(propInfo == null)
			{
				return SafetyNet.Option<T>.None();
			}

			object value = propInfo.GetValue(_anonymousParameters, null);

			if(value==null)
			{
				return SafetyNet.Option<T>.None();
			}

			return SafetyNet.Option<T>.Some((T)value);
		}
	}

	public abstract class SceneComponent : MonoBehaviour
	{
		private UnityAction _toCallOnClosed;

		public void SetToCallOnClosed(UnityAction toCallOnClosed)
		{
			_toCallOnClosed = toCallOnClosed;
		}

		/// <summary>
		/// Receives the scene parameters.
		/// </summary>
		public abstract void ReceiveSceneParameters(SceneParameters sceneParameters);

		/// <summary>
		/// A missing value returns default(T); isOptional only lowers the log from error to info.
		/// </summary>
		public T GetSceneParameter<T>(string parameterName, SceneParameters sceneParameters, bool isOptional=false)
		{
			T toReturn = default(T);
			sceneParameters.GetParameterValue<T>(parameterName).Match(
				returned => toReturn = returned,
				()=>
				{
					if(!isOptional)
					{
						Debug.LogError(parameterName + " not found or specified!");
					}
					else
					{
						Debug.Log(parameterName + " not found or specified.");
					}
				});
			return toReturn;
		}

		/// <summary>
		/// Overrides must call base.OnDestroy, or the closing callback never runs.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if(_toCallOnClosed != null)
			{
				_toCallOnClosed();
			}
		}

	}

	public class BundleLoadingParameters
	{
		public AssetBundleManager assetManager;
		public string[] bundlesToLoad;
		public string[] bundlesToUnload;

		public BundleLoadingParameters()
		{
			this.assetManager = null;
			this.bundlesToLoad = null;
			this.bundlesToUnload = null;
		}

		public BundleLoadingParameters(string[] bundlesToLoad, AssetBundleManager assetManager, string[] bundlesToUnload=null)
		{
			this.assetManager = assetManager;
			this.bundlesToLoad = bundlesToLoad;
			this.bundlesToUnload = bundlesToUnload;
		}
	}
}
