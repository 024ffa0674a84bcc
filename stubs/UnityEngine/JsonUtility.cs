// Stand-in for UnityEngine.JsonUtility, handing on to Newtonsoft.Json with Unity's member rules: public
// fields and [SerializeField] private fields, not properties or [NonSerialized] fields.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return default(T);
			}
			try
			{
				return JsonConvert.DeserializeObject<T>(json, settings);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		sealed class FieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				var names = new HashSet<string>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Object).IsAssignableFrom(field.FieldType) || typeof(Delegate).IsAssignableFrom(field.FieldType))
						{
							continue;
						}
						// Unlike Unity, a field whose class lacks [Serializable], or a Dictionary
						// field, is still read.
						if ((field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && names.Add(field.Name))
						{
							members.Add(field);
						}
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// Forcing every chosen field writable lets readonly fields be set, which Unity's
				// serializer skips.
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}
	}
}
