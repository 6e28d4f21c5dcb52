/*
 * Serializes objects to JSON strings and back with DataContractJsonSerializer, reached entirely
 * through reflection. The static constructor finds the serializer type, loading an older framework
 * assembly if the first lookup fails. It then caches the ReadObject and WriteObject methods. Each
 * call builds a fresh serializer for the runtime type involved. Failures are logged and turned
 * into an empty string or null rather than thrown.
 */
using System;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Offers functionality of serializing instances to JSON string.
    /// </summary>
    public class JsonSerializer
    {
        /// <summary>
        /// Shared fallback logger used by every instance constructed without one.
        /// </summary>
        private static readonly sydeTix.Logger.IAppLog _defaultLog = new sydeTix.Logger.AppLog("'JS: ", true);

        private readonly sydeTix.Logger.IAppLog _log;

        // System.Runtime.Serialization.DataContractJsonSerializer
        private static readonly System.Reflection.Assembly _jsonAssembly =
            // System.Runtime.Serialization - OS 4.0
            new System.Runtime.Serialization.DataContractAttribute().GetType().Assembly;

        /// <summary>
        /// Looked up with throwOnError false, so a missing type yields null and triggers the
        /// fallback in the static constructor.
        /// </summary>
        private static readonly Type _dataContractJsonSerializer_Type =
          _jsonAssembly.GetType("System.Runtime.Serialization.Json.DataContractJsonSerializer", false);
        private static readonly System.Reflection.MethodInfo _dataContractJsonSerializer_ReadObject;
        private static readonly System.Reflection.MethodInfo _dataContractJsonSerializer_WriteObject;

        static JsonSerializer()
        {
            if (_dataContractJsonSerializer_Type == null)
            {
                // Assembly.Load throws rather than returning null when the assembly cannot be
                // found, which makes the type initializer fail for the whole class.
                _jsonAssembly = System.Reflection.Assembly.Load("System.ServiceModel.Web, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, processorArchitecture=MSIL");
                Logic.Assert(_jsonAssembly != null, "Could not load assembly: {0}", "System.ServiceModel.Web, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, processorArchitecture=MSIL");
                _dataContractJsonSerializer_Type = _jsonAssembly.GetType("System.Runtime.Serialization.Json.DataContractJsonSerializer");
            }

            // Exact parameter lists select the Stream overloads among the several ReadObject and
            // WriteObject overloads.
            _dataContractJsonSerializer_ReadObject =
                _dataContractJsonSerializer_Type.GetMethod("ReadObject", new Type[] { typeof(Stream) });
            _dataContractJsonSerializer_WriteObject =
                _dataContractJsonSerializer_Type.GetMethod("WriteObject", new Type[] { typeof(Stream), typeof(object) });
        }

        /// <summary>
        /// Constructor for this class implementation.
        /// </summary>
        /// <param name="log"></param>
        public JsonSerializer(IAppLog log = null)
        {
            _log = log != null ? log : _defaultLog;
        }

        /// <summary>
        /// Serializes provided object to JSON string.
        /// </summary>
        /// <param name="item">Object to serialize to JSON string</param>
        /// <returns>String in JSON format</returns>
        public string SerializeToJsonString(Object item)
        {
            string res = string.Empty;

            if (item != null)
            {
                try
                {
                    // The serializer is bound to item's runtime type, so a derived object is
                    // written with its own members rather than those of a declared base type.
                    object ser = Activator.CreateInstance(_dataContractJsonSerializer_Type, item.GetType());
                    using (MemoryStream ms = new MemoryStream())
                    {
                        _dataContractJsonSerializer_WriteObject.Invoke(ser, new object[] { ms, item });
                        // Rewinding is required because WriteObject leaves the position at the
                        // end, and ReadToEnd would otherwise return an empty string.
                        ms.Seek(0, SeekOrigin.Begin);

                        using (var stream = new StreamReader(ms))
                        {
                            res = stream.ReadToEnd();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Invoke wraps serializer errors in TargetInvocationException, so the logged
                    // exception carries the real cause as its inner exception.
                    _log.Error("Exception occurred while serializing... Exception = {0}", e);
                }
            }

            return res;
        }

        /// <summary>
        /// Deserialize given JSON string as of specific type.
        /// </summary>
        /// <param name="type">Target type</param>
        /// <param name="json">JSON string value</param>
        /// <returns>Instance</returns>
        public Object Deserialize(Type type, string json)
        {
            object result = null;

            // A null type or a null or empty json skips the work and returns null, the same value
            // a failed parse gives.
            if (type != null && !string.IsNullOrEmpty(json))
            {
                try
                {
                    object ser = Activator.CreateInstance(_dataContractJsonSerializer_Type, type);
                    // The string is encoded as UTF-8 because the serializer reads bytes from a
                    // stream.
                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                    {
                        result = _dataContractJsonSerializer_ReadObject.Invoke(ser, new object[] { stream });
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Exception occurred while deserializing... Exception = {0}", e);
                }
            }

            return result;
        }
    }
}
