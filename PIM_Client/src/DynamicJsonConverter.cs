/*
 * Lets JavaScriptSerializer turn JSON into dynamic objects. Once DynamicJsonConverter is
 * registered, deserializing to object yields a DynamicJsonObject wrapping the parsed dictionary,
 * and member access on it reads dictionary keys. Nested objects and objects inside arrays are
 * wrapped again at the moment they are accessed, so the whole tree can be walked with dot syntax.
 * Serialization is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Dynamic;
using System.Collections.ObjectModel;
using System.Web.Script.Serialization;

namespace PIM_Client
{
    public class DynamicJsonObject : DynamicObject
    {
        private IDictionary<string, object> Dictionary { get; set; }

        public DynamicJsonObject(IDictionary<string, object> dictionary)
        {
            this.Dictionary = dictionary;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // The key is looked up before the ContainsKey result is computed, so the wrapping
            // below only applies to values that were found.
            result = this.Dictionary[binder.Name];
            if (result is IDictionary<string, object>)
            {
                // A fresh wrapper is created on every access, so for {"a":{"b":1}} each read of
                // obj.a returns a new object and obj.a.b gives 1.
                result = new DynamicJsonObject(result as IDictionary<string, object>);
            }
            else if (result is ArrayList && (result as ArrayList) is IDictionary<string, object>)
            {
                result = new List<DynamicJsonObject>((result as ArrayList).ToArray().Select(x => new DynamicJsonObject(x as IDictionary<string, object>)));
            }
            else if(result is ArrayList)
            {
                // Only direct dictionary elements are wrapped: [{"x":1},2] becomes a List<object>
                // holding a DynamicJsonObject and 2, and any array nested inside stays an
                // ArrayList.
                List<object> objList = new List<object>();
                foreach (var f in (result as ArrayList).ToArray())
                {
                    if (f is IDictionary<string, object>)
                    {
                        objList.Add(new DynamicJsonObject(f as IDictionary<string, object>));
                    }
                    else
                    {
                        objList.Add(f);
                    }

                }
                result = objList;
            }

            return this.Dictionary.ContainsKey(binder.Name);
        }
    }


    public class DynamicJsonConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // Only a request for object produces the dynamic wrapper; any other target type gets
            // null.
            if (type == typeof(object))
            {
                return new DynamicJsonObject(dictionary);
            }

            return null;
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            // The converter works one way only, from JSON to dynamic objects; serializing through
            // it throws.
            throw new NotSupportedException();
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                // Listing only object makes the serializer use this converter when the target type
                // is object.
                return new ReadOnlyCollection<Type>(new List<Type>(new[] { typeof(object) }));
            }
        }

    }

}
