// Stand-in for the engine's JsonUtility (UnityEngine), handing on to Newtonsoft.Json.
// Like the engine's serializer it writes the public and [SerializeField] fields, never properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.Assembly == typeof(object).Assembly)
                {
                    return base.GetSerializableMembers(objectType);
                }
                return Engine.SerializedFields(objectType)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                // Fields holding engine objects are dropped from the output here, and a null list,
                // array or serializable class is written as an empty one.
                property.ValueProvider = new EmptyForNull(property.ValueProvider, property.PropertyType);
                return property;
            }
        }

        /// <summary>Like the engine, writes null strings, lists, arrays and serializable classes as empty ones.</summary>
        private sealed class EmptyForNull : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public EmptyForNull(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public object GetValue(object target) => inner.GetValue(target) ?? Engine.CreateDefault(type, 0);

            public void SetValue(object target, object value) => inner.SetValue(target, value);
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var writer = new StringWriter();
            using (var json = new JsonTextWriter(writer) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                JsonSerializer.Create(settings).Serialize(json, obj);
            }
            return writer.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // Any type is created here, engine objects included, even through a non-public
            // constructor. The engine's FromJson refuses types derived from MonoBehaviour or
            // ScriptableObject and leaves those to FromJsonOverwrite.
            object target = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }
}
