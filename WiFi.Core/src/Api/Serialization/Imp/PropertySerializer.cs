/*
 * Turns the instance properties of an object into one flat byte sequence, and fills an existing
 * object back from such a sequence. Writing maps each property's type to a category string through
 * TypeKeyDictionary, then runs the matching handler from SerializePropertyFunctions. Primitives
 * take a second lookup through PrimitivesKeyDictionary and PrimitiveFuncs. The bytes are joined in
 * the order GetProperties returns the properties. Reading walks the same property order, picks a
 * reader by the property's type, and moves one shared cursor forward by the byte count each reader
 * returns. The two directions only match when both see the same properties in the same order at
 * the same widths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace WiFi.Core.Api.Serialization.Imp
{
    /// <summary>
    /// Every lookup table is an instance field built in the constructor, and most steps are
    /// virtual, so a subclass can replace one handler without touching the dispatch.
    /// </summary>
    public class PropertySerializer<T> : IPropertySerializer<T>
    {

        /// <summary>
        /// Used only by SerializeArray. Each element arrives boxed as ValueType and is unboxed to
        /// the exact key type, so the key must equal the element type; for example, an int element
        /// 5 becomes 4 bytes in machine byte order. Byte is absent because SerializeArray copies
        /// byte arrays directly.
        /// </summary>
        private ConcurrentDictionary<Type, Func<ValueType, byte[]>> m_ToBytesByType; 
        /// <summary>
        /// Keyed by the category strings that PrimitivesKeyDictionary yields; each function reads
        /// the property from the object and returns its bytes, or null to write nothing.
        /// </summary>
        protected ConcurrentDictionary<string,Func<PropertyInfo, T, IEnumerable<byte>>> PrimitiveFuncs;
        /// <summary>
        /// The string keys here must match the keys in PrimitiveFuncs. "String" and "Single" have no
        /// function there, so properties of those types are serialized to nothing.
        /// </summary>
        internal ConcurrentDictionary<Type, string> PrimitivesKeyDictionary;
        /// <summary>
        /// First-level dispatch by exact Type. Enum properties only match because GetPropertyType
        /// rewrites them to typeof(Enum) or typeof(Enum[]). A type with no entry here, such as
        /// string or sbyte, or a category with no entry in SerializePropertyFunctions, makes
        /// SerializeProperty return null, so the property adds no bytes.
        /// </summary>
        internal ConcurrentDictionary<Type, string> TypeKeyDictionary;
        /// <summary>
        /// Shared signature of the category handlers; a null return means the property contributes
        /// nothing.
        /// </summary>
        protected delegate byte[] SerializeFunc(PropertyInfo property, T obj);
        protected ConcurrentDictionary<string, SerializeFunc> SerializePropertyFunctions;

        /// <summary>
        /// The five tables do not read one another while they are built; they only have to exist
        /// before any serialize or deserialize call.
        /// </summary>
        public PropertySerializer()
        {
            InitToBytesByType();
            InitPrimitiveFunctions();
            InitPrimitivesKeyDictionary();
            InitTypeKeyDictionary();
            InitSerializePropertyFunctions();
        }

        public byte[] SerializeObjectToByteArray(T objectToSerialize)
        {
            var values = new List<byte>();
            // objectToSerialize must not be null: GetProperties then leaves properties null, and
            // ToList throws ArgumentNullException.
            GetProperties(objectToSerialize,out var properties);
            // AddRange drops null results, so a skipped property leaves no gap and the next
            // property's bytes follow at once. An int 1 followed by a bool true gives 01 00 00 00
            // 01 on a little-endian machine.
            properties.ToList().ForEach(property =>AddRange(values,SerializeProperty(property, objectToSerialize)));
            // An object that writes no bytes at all gives null rather than an empty array.
            return values.Count <= 0 ? null : values.ToArray();
        }

        /// <summary>
        /// Fills objectTo in place. Arrays inside it must already be allocated at the expected
        /// length, because the array readers size themselves from the existing instance.
        /// </summary>
        public void DeserializeObjectFromByteArray(T objectTo, byte[] array)
        {
            if (objectTo is null) return;
            // A byte[] target is a raw copy starting at offset 0. A target of 8 bytes with a
            // 5-byte input has its first 5 bytes overwritten and keeps the last 3.
            if (typeof(T)==typeof(byte[])||(objectTo.GetType()==typeof(byte[])))
            {
                var res = objectTo as byte[];
                if (res.Length<array.Length)
                    throw new ArgumentOutOfRangeException($"{nameof(objectTo)} length \"{res.Length}\" is less than {nameof(array)}");
                Array.Copy(array,res,array.Length);
                return;
            }
            GetProperties(objectTo, out var properties);
            // index is the read cursor shared by all properties; each reader returns how many
            // bytes it consumed, and 0 leaves the cursor where it is.
            var index = 0;
            foreach (var property in properties)
            {
                try
                {
                    // If a reader throws, the catch below swallows the exception; index is not
                    // advanced and the loop goes on to the next property at the same position.
                    index += DeserializePropertyValue(property, objectTo, array, index);
                    // The loop stops early only when the cursor lands exactly on the end of the
                    // input.
                    if (index == array.Length)
                        break;
                }
                catch(Exception ex)
                {
                    // ignored
                }
            }
        }
        private void InitToBytesByType()
        {
            m_ToBytesByType = new ConcurrentDictionary<Type, Func<ValueType, byte[]>>(new List<KeyValuePair<Type, Func<ValueType, byte[]>>>()
            {
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(int), b => BitConverter.GetBytes((int)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(uint), b => BitConverter.GetBytes((uint)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(short), b =>BitConverter.GetBytes((short)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(ushort), b =>BitConverter.GetBytes((ushort)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(bool), b => BitConverter.GetBytes((bool)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(long), b => BitConverter.GetBytes((long)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(ulong), b => BitConverter.GetBytes((ulong)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(double), b => BitConverter.GetBytes((double)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(float), b => BitConverter.GetBytes((float)b)),
                new KeyValuePair<Type, Func<ValueType, byte[]>>(typeof(char), b => BitConverter.GetBytes((char)b))
            });

        }

        /// <summary>
        /// The SerializeNumericType, SerializeChar and SerializeBool method groups return byte[],
        /// which these entries use as IEnumerable&lt;byte&gt;.
        /// </summary>
        private void InitPrimitiveFunctions()
        {
            PrimitiveFuncs = new ConcurrentDictionary<string, Func<PropertyInfo, T, IEnumerable<byte>>>(new List<KeyValuePair<string, Func<PropertyInfo, T, IEnumerable<byte>>>>()
            {
                new KeyValuePair<string, Func<PropertyInfo, T, IEnumerable<byte>>>("numeric" ,SerializeNumericType),
                new KeyValuePair<string, Func<PropertyInfo, T, IEnumerable<byte>>>("Char",SerializeChar),
                new KeyValuePair<string, Func<PropertyInfo, T, IEnumerable<byte>>>("Boolean",SerializeBool)
            });
        }

        /// <summary>
        /// Byte through double share the single "numeric" function, which picks the width from the
        /// runtime value.
        /// </summary>
        private void InitPrimitivesKeyDictionary()
        {
            PrimitivesKeyDictionary = new ConcurrentDictionary<Type, string>(new List<KeyValuePair<Type, string>>()
            {
                new KeyValuePair<Type, string>(typeof(bool),"Boolean"),
                new KeyValuePair<Type, string>(typeof(byte), "numeric"),
                new KeyValuePair<Type, string>(typeof(short), "numeric"),
                new KeyValuePair<Type, string>(typeof(ushort), "numeric"),
                new KeyValuePair<Type, string>(typeof(int), "numeric"),
                new KeyValuePair<Type, string>(typeof(uint), "numeric"),
                new KeyValuePair<Type, string>(typeof(long), "numeric"),
                new KeyValuePair<Type, string>(typeof(ulong), "numeric"),
                new KeyValuePair<Type, string>(typeof(char), "Char"),
                new KeyValuePair<Type, string>(typeof(string), "String"),
                new KeyValuePair<Type, string>(typeof(double), "numeric"),
                new KeyValuePair<Type, string>(typeof(float),"Single"),

            });
        }

        /// <summary>
        /// Each numeric type, bool and char goes through the primitive path; arrays of primitives
        /// go through the array path. sbyte and its array have no entry.
        /// </summary>
        private void InitTypeKeyDictionary()
        {
            TypeKeyDictionary = new ConcurrentDictionary<Type, string>(new List<KeyValuePair<Type, string>>()
                {
                    new KeyValuePair<Type, string>(typeof(bool),"primitive"),
                    new KeyValuePair<Type, string>(typeof(byte),"primitive"),
                    new KeyValuePair<Type, string>(typeof(short),"primitive"),
                    new KeyValuePair<Type, string>(typeof(ushort),"primitive"),
                    new KeyValuePair<Type, string>(typeof(int),"primitive"),
                    new KeyValuePair<Type, string>(typeof(uint),"primitive"),
                    new KeyValuePair<Type, string>(typeof(long),"primitive"),
                    new KeyValuePair<Type, string>(typeof(ulong),"primitive"),
                    new KeyValuePair<Type, string>(typeof(double),"primitive"),
                    new KeyValuePair<Type, string>(typeof(float),"primitive"),
                    new KeyValuePair<Type, string>(typeof(char),"primitive"),
                    new KeyValuePair<Type, string>(typeof(Enum),"Enum"),
                    new KeyValuePair<Type, string>(typeof(Enum[]),typeof(Enum[]).Name),
                    new KeyValuePair<Type, string>(typeof(byte[]),"array"),
                    new KeyValuePair<Type, string>(typeof(object[]),"array"),
                    new KeyValuePair<Type, string>(typeof(uint[]),"array"),
                    new KeyValuePair<Type, string>(typeof(int[]),"array"),
                    new KeyValuePair<Type, string>(typeof(short[]),"array"),
                    new KeyValuePair<Type, string>(typeof(ushort[]),"array"),
                    new KeyValuePair<Type, string>(typeof(bool[]),"array"),
                    new KeyValuePair<Type, string>(typeof(double[]),"array"),
                    new KeyValuePair<Type, string>(typeof(ulong[]),"array"),
                    new KeyValuePair<Type, string>(typeof(long[]),"array"),
                    new KeyValuePair<Type, string>(typeof(float[]),"array"),
                    new KeyValuePair<Type, string>(typeof(char[]),"array"),
                    new KeyValuePair<Type, string>(typeof(string[]),"stringarray"),
                    new KeyValuePair<Type, string>(typeof(Array),"array"),
                    new KeyValuePair<Type, string>(typeof(object),"Object")
                }
                );
        }

        /// <summary>
        /// Maps the category strings from TypeKeyDictionary to handlers; only these four categories
        /// can produce bytes.
        /// </summary>
        private void InitSerializePropertyFunctions()
        {
            SerializePropertyFunctions = new ConcurrentDictionary<string, SerializeFunc>(new List<KeyValuePair<string, SerializeFunc>>()
            {
                new KeyValuePair<string, SerializeFunc>("primitive",SerializePrimitive),
                new KeyValuePair<string, SerializeFunc>("array",SerializeArray),
                new KeyValuePair<string, SerializeFunc>("Enum",SerializeEnum),
                new KeyValuePair<string, SerializeFunc>("class",SerializeClass)
            });
        }

        /// <summary>
        /// Uses the runtime type of data, not T, so the properties of a derived object are
        /// included, along with non-public instance properties. A null data gives a null array
        /// rather than an empty one.
        /// </summary>
        protected internal virtual void GetProperties(T data, out PropertyInfo[] properties)
        {
            properties = null;
            if (data == null) return;
            var type = data.GetType();
            properties = type.GetProperties(BindingFlags.ExactBinding | BindingFlags.GetProperty |
                                                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        protected virtual void AddRange(List<byte> values, byte[] range)
        {
            if (values == null || range == null) return;
            values.AddRange(range);
        }

        /// <summary>
        /// TryAdd keeps the first property seen under each name, and the result is true in every
        /// case that returns. A null data leaves props null, and the foreach then throws
        /// NullReferenceException.
        /// </summary>
        protected virtual bool GetPropertiesDictionary(T data, ConcurrentDictionary<string, PropertyInfo> dictionary)
        {
            GetProperties(data, out var props);
            foreach (var property in props)
                dictionary.TryAdd(property.Name, property);

            return true;
        }

        /// <summary>
        /// True for every primitive except char and bool, which includes byte, sbyte and float.
        /// </summary>
        protected virtual bool IsNumeric(Type type)
        {
            return type.IsPrimitive && type != typeof(char) && type != typeof(bool);
        }
        protected virtual bool IsChar(Type type)
        {
            return type.IsPrimitive && type == typeof(char);
        }
        protected virtual bool IsBool(Type type)
        {
            return type.IsPrimitive && type == typeof(bool);
        }

        protected virtual bool IsString(Type type)
        {
            return type.IsPrimitive && type == typeof(string);
        }

        /// <summary>
        /// Two dispatch steps: type to category, then category to handler. An int property goes to
        /// "primitive", then SerializePrimitive, then "numeric", then SerializeNumericType, and
        /// yields 4 bytes. A miss at either step gives null.
        /// </summary>
        protected internal virtual byte[] SerializeProperty(PropertyInfo property, T obj)
        {
            var propertyType = GetPropertyType(property);
            TypeKeyDictionary.TryGetValue(propertyType, out var type);
            if (type == null) return null;
            SerializePropertyFunctions.TryGetValue(type, out var func);
            if (func == null) return null;
            var bytes = func.Invoke(property, obj);
            return bytes?.ToArray();
        }

        /// <summary>
        /// Rewrites every enum type to typeof(Enum), and every array of enums to typeof(Enum[]), so
        /// the exact-type lookup in TypeKeyDictionary has one key for all enums. Other types pass
        /// through unchanged.
        /// </summary>
        protected virtual Type GetPropertyType(PropertyInfo property)
        {
            var type = property.PropertyType;
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                if (elementType != null && elementType.IsEnum)
                    return typeof(Enum[]);
                return type;
            }

            if (type.IsEnum)
                return typeof(Enum);
            return type;
        }

        protected virtual byte[] SerializeEnum(PropertyInfo property, T structure)
        {
            var underlying = Enum.GetUnderlyingType(property.PropertyType);
            var value = property.GetValue(structure, null) as Enum;
            if (underlying == typeof(byte) || underlying == typeof(sbyte))
            {
                // For an enum with a byte underlying type, a value of 3 becomes the single byte
                // 03.
                var b = (byte) Convert.ChangeType(value, TypeCode.Byte);
                return new[] {b};
            }
            if (underlying == typeof(short)|| underlying == typeof(ushort))
                return BitConverter.GetBytes((short)Convert.ChangeType(value, TypeCode.Int16));
            // Enums are written at the width of their underlying type: 1 byte for byte or sbyte, 2
            // for short or ushort, 4 for int or uint, 8 otherwise; reading consumes the same width.
            return underlying == typeof(int) || underlying == typeof(uint) ? BitConverter.GetBytes((int) Convert.ChangeType(value, TypeCode.Int32)) : BitConverter.GetBytes((long) Convert.ChangeType(value, TypeCode.Int64));
        }

        protected virtual byte[] SerializeClass(PropertyInfo property, T structure)
        {
            return null;
        }

        /// <summary>
        /// Writes each string as its ASCII bytes followed by one zero terminator, and a null entry
        /// as a bare 0, so {"ab", null} becomes 61 62 00 00.
        /// </summary>
        protected virtual byte[] SerializeStringArray(IEnumerable<string> stringArray)
        {
            var valuesBytes = new List<byte>();
            stringArray.ToList().ForEach(str =>
            {
                if (str!=null)
                    valuesBytes.AddRange(Encoding.ASCII.GetBytes(str));
                valuesBytes.Add(0);
            } );
            return valuesBytes.ToArray();


        }

        protected internal virtual byte[] SerializeArray(PropertyInfo property, T structure)
        {
            var elementType = property.PropertyType.GetElementType();
            // Only primitive element types are written, each at its in-memory width, which is the
            // width DeSerializeArray reads back. Enum and string arrays produce null and add no
            // bytes.
            if (elementType == null || !elementType.IsPrimitive) return null;
            if (elementType == typeof(byte))
            {
                // Byte arrays are copied through without conversion; an empty one yields null, so
                // it adds no bytes.
                var bytes = ((Array) property.GetValue(structure, null)).Cast<byte>().ToArray();
                return bytes.Length == 0 ? null : bytes;
            }

            var array = (Array) property.GetValue(structure, null);
            var values = new List<byte>();
            // Elements are written back to back with no length prefix, so an int[] {1, 2} becomes
            // 8 bytes and the reader must already know the count.
            foreach (var value in array.Cast<ValueType>())
            {
                // Element types missing from m_ToBytesByType, such as sbyte, are skipped silently,
                // so they add no bytes.
                m_ToBytesByType.TryGetValue(elementType, out var toBytes);
                if (toBytes != null)
                    values.AddRange(toBytes.Invoke(value));
            }

            return values.Count > 0 ? values.ToArray() : null;
        }

        /// <summary>
        /// Second-level lookup for primitives; a type or category with no function gives null.
        /// </summary>
        protected virtual byte[] SerializePrimitive(PropertyInfo property, T obj)
        {
            var propertyTypeClass = property.PropertyType;
            PrimitivesKeyDictionary.TryGetValue(propertyTypeClass, out var value);
            if (value == null) return null;
            PrimitiveFuncs.TryGetValue(value, out var func);
            if (func == null) return null;
            var result = func.Invoke(property, obj);
            if (result == null) return null;
            return result.ToArray();
        }

        /// <summary>
        /// Writes the 2-byte UTF-16 code unit of the char.
        /// </summary>
        protected virtual byte[] SerializeChar(PropertyInfo property, T obj)
        {
            return BitConverter.GetBytes((char) property.GetValue(obj, null));
        }

        /// <summary>
        /// Writes one byte, 1 for true and 0 for false.
        /// </summary>
        protected virtual byte[] SerializeBool(PropertyInfo property, T obj)
        {
            return BitConverter.GetBytes((bool) property.GetValue(obj, null));
        }

        protected virtual byte[] SerializeString(PropertyInfo property, T obj)
        {
            return Encoding.Default.GetBytes((string) property.GetValue(obj, null));
        }
        /// <summary>
        /// BitConverter has no byte overload, so a byte becomes a one-element array. For other
        /// types, dynamic picks the overload from the boxed value's runtime type: short gives 2
        /// bytes, int 4 and double 8.
        /// </summary>
        protected virtual byte[] SerializeNumericType(PropertyInfo property, T obj)
        {
            var propertyTypeClass = property.PropertyType;
            var value = property.GetValue(obj, null);
            return propertyTypeClass == typeof(byte)? new[] { (byte)value }:BitConverter.GetBytes((dynamic)value);
        }

        /// <summary>
        /// The number of bytes to read comes from the array already in the property, not from the
        /// input. An int[3] claims 12 bytes, whatever its current contents.
        /// </summary>
        protected internal virtual int DeSerializeArray(PropertyInfo property, T obj, byte[] bytes, int index)
        {
            var arrayType = property.PropertyType;
            var elementType = arrayType.GetElementType();
            if (elementType == null || !elementType.IsPrimitive || !arrayType.IsArray) return 0;
            // A null array claims no bytes, so it is left null and the cursor does not move.
            var arrayLength =   property.GetValue(obj, null) != null ? Buffer.ByteLength((Array)property.GetValue(obj, null)):0;
            if (arrayLength <= 0) return 0;
            // count is clamped to the bytes left after index; with 8 bytes left for an int[3],
            // only the first two elements and their bytes are overwritten.
            var count = arrayLength <= bytes.Length - index ? arrayLength : bytes.Length - index;
            var tempArray = (Array)property.GetValue(obj, null);
            // BlockCopy writes raw bytes into the existing instance, so each element keeps machine
            // byte order, the same order BitConverter used when writing.
            Buffer.BlockCopy(bytes, index, tempArray, 0, count);
            property.SetValue(obj, tempArray, null);
            // The return is the array's full byte length even when fewer bytes were copied, and
            // the caller advances the cursor by that amount.
            return arrayLength;
        }

        /// <summary>
        /// The element count comes from the existing array, and each element is read at the width
        /// of the enum's underlying type. Three elements of an int-based enum consume 12 bytes.
        /// </summary>
        protected internal virtual int DeSerializeEnumArray(PropertyInfo property, T obj, byte[] bytes, int index)
        {
            var arrayType = property.PropertyType;
            var elementType = arrayType.GetElementType();
            if (elementType == null || !elementType.IsEnum || !arrayType.IsArray) return 0;
            var bytesLength = 0;
            var array = (Array)property.GetValue(obj, null);
            if (array!=null)
                bytesLength = array.Length * Marshal.SizeOf(Enum.GetUnderlyingType(elementType));

            if (bytesLength <= 0) return 0;
            var size = Marshal.SizeOf(Enum.GetUnderlyingType(elementType));
            var ar = Enum.GetValues(elementType);
            for (int i = 0; i < array.Length; i++)
            {
                // Each element is read at the width of the enum's underlying type, as SerializeEnum
                // writes a single value.
                var at = index + i * size;
                var enumValue = ReadEnumValue(bytes, at, size);
                // For each element, the members are compared by their value as UInt64; the first
                // match is stored and the search stops. With no match, the element keeps its old
                // value.
                foreach (var dt in ar.Cast<object>().Select(value => new { value, test = (Enum.Parse(elementType, value.ToString()) as Enum) }).
                    Select(pair => new { entry = pair, uint64 = Convert.ToUInt64(pair.test) }).
                    Where(pair => pair.uint64 == enumValue).
                    Select(pair => pair.entry.value))
                {
                    array.SetValue(dt, i);
                    break;
                }
            }
            property.SetValue(obj, array, null);
            return bytesLength;
        }

        /// <summary>
        /// Every read here starts at offset 0 of bytes, so the caller must pass a slice that begins
        /// at the value. A char takes only the first byte.
        /// </summary>
        protected virtual void DeSerializePrimitive(PropertyInfo property, T obj, byte[] bytes)
        {
            var propertyTypeClass = property.PropertyType;
            if(IsNumeric(propertyTypeClass))
            {
                DeSerializeNumericType(property, obj, bytes);
                return;
            }
            if (IsChar(propertyTypeClass))
            {
                char value = (char)bytes[0];
                property.SetValue(obj, value, null);
                return;
            }
            if (IsBool(propertyTypeClass))
            {
                var value = BitConverter.ToBoolean(bytes, 0);
                property.SetValue(obj, value, null);
                return;
            }

            if (IsString(propertyTypeClass))
            {
                var value = BitConverter.ToString(bytes);
                property.SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// Widths here must match what serialization wrote: bool takes 1 byte and char takes 2
        /// bytes, but only the low byte is read. Float falls through to value 0 with size 0, so it
        /// reads as zero and consumes no bytes.
        /// </summary>
        protected virtual int DeserializeBaseType(PropertyInfo property,T obj, byte[] bytes, int index)
        {
            // Each branch reads at index and returns that type's width: an int at index 4 reads
            // bytes 4 to 7 and returns 4, which moves the caller's cursor on to 8.
            var propertyTypeClass = property.PropertyType;
            var size = 0;
            dynamic value;
            if (propertyTypeClass == typeof(int))
            {
                value = BitConverter.ToInt32(bytes, index);
                size = sizeof(int);
            }
            else if (propertyTypeClass == typeof(short))
            {
                value =BitConverter.ToInt16(bytes, index);
                size = sizeof(short);
            }
            else  if (propertyTypeClass == typeof(bool))
            {
                value = BitConverter.ToBoolean(bytes, index);
                size=sizeof(bool);
            }
            else if (propertyTypeClass == typeof(byte))
            {
                value = bytes[index];
                size=sizeof(byte);
            }

            else if (propertyTypeClass == typeof(double))
            {
                value = BitConverter.ToDouble(bytes, index);
                size=sizeof(double);
            }
            else if (propertyTypeClass == typeof(string))
            {
                value = BitConverter.ToString(bytes, index);
                size = ((string) value).Length;
            }
            else if (propertyTypeClass == typeof(uint))
            {
                value = BitConverter.ToUInt32(bytes, index);
                size = sizeof(uint);
            }
            else if (propertyTypeClass == typeof(ushort))
            {
                value = BitConverter.ToUInt16(bytes, index);
                size = sizeof(ushort);
            }
            else if (propertyTypeClass == typeof(long))
            {
                value = BitConverter.ToInt64(bytes, index);
                size = sizeof(long);
            }
            else if (propertyTypeClass == typeof(ulong))
            {
                value = BitConverter.ToUInt64(bytes, index);
                size = sizeof(ulong);
            }
            else if (propertyTypeClass ==typeof(char))
            {
                value = (char)bytes[index];
                size=sizeof(char);
            }
            else
            {
                value = 0;
            }

            // The dynamic value is boxed with the same type as the property in every matched
            // branch, so SetValue needs no conversion there.
            property.SetValue(obj, value, null);
            return size;
        }

        /// <summary>
        /// Like DeSerializePrimitive, this reads from offset 0; any type not listed gets the boxed
        /// int 0.
        /// </summary>
        protected virtual void DeSerializeNumericType(PropertyInfo property, T obj, byte[] bytes)
        {
            object value;
            var propertyTypeClass = property.PropertyType;
            if (propertyTypeClass == typeof(int))
            {
                value = BitConverter.ToInt32(bytes, 0);
            }
            else if (propertyTypeClass == typeof(short))
            {
                value =BitConverter.ToInt16(bytes, 0);            }
            else if (propertyTypeClass == typeof(byte))
            {
                value = bytes[0];
            }
            else if (propertyTypeClass == typeof(double))
            {
                value = BitConverter.ToDouble(bytes, 0);
            }
            else if (propertyTypeClass == typeof(uint))
            {
                value = BitConverter.ToUInt32(bytes, 0);
            }
            else if (propertyTypeClass == typeof(ushort))
            {
                value = BitConverter.ToUInt16(bytes, 0);
            }
            else
            {
                value = 0;
            }

            property.SetValue(obj, value, null);
        }



        /// <summary>
        /// Reads an enum's numeric value at the width of its underlying type: 1, 2, 4 or 8 bytes.
        /// </summary>
        private static ulong ReadEnumValue(byte[] bytes, int index, int size)
        {
            return size == sizeof(byte) ? bytes[index] : size == sizeof(ushort) ? BitConverter.ToUInt16(bytes, index) : size == sizeof(uint) ? BitConverter.ToUInt32(bytes, index) : BitConverter.ToUInt64(bytes, index);
        }

        /// <summary>
        /// Reads the width SerializeEnum writes for the enum's underlying type and assigns the
        /// member whose numeric value matches. If no member matches, the property keeps its current
        /// value, but the bytes are still consumed.
        /// </summary>
        protected virtual int DeSerializeEnumType(PropertyInfo property, T obj, byte[] bytes, int index)
        {
            var type = property.PropertyType;
            var enumValue = property.GetValue(obj, null);
            var ar = Enum.GetValues(type);
            // The width comes from the underlying type: an enum based on short has size 2 and is
            // read with ToUInt16.
            var size = Marshal.SizeOf(Enum.GetUnderlyingType(type));
            var value = ReadEnumValue(bytes, index, size);
            foreach (var member in ar)
            {
                // Each member is compared by its numeric value; for a byte enum whose member
                // equals 2, an input byte 02 selects that member.
                var parsed = Enum.Parse(type, (member.ToString())) as Enum;
                var convert = Convert.ToUInt64(parsed);
                if (convert == value)
                {
                    property.SetValue(obj, member, null);
                    break;
                }
            }
            return size;
            
        }
        /// <summary>
        /// Picks a reader by the kind of the declared type. The primitive test comes first, and the
        /// element-type test splits enum arrays from other arrays. Strings, classes and other types
        /// match no branch and return 0, so they consume no bytes.
        /// </summary>
        protected virtual int DeserializePropertyValue(PropertyInfo property,T obj, byte[] arrayBytes,int index)
        {
            var type = property.PropertyType;
            var elementType = type.GetElementType();
            var size = 0;

            if (type.IsPrimitive)
                size = DeserializeBaseType(property, obj, arrayBytes, index);
            else if (type.IsEnum)
                size =DeSerializeEnumType(property, obj, arrayBytes, index);
            else if (elementType != null && type.IsArray && !elementType.IsEnum)
                size = DeSerializeArray(property, obj, arrayBytes,  index);
            else if (elementType != null && type.IsArray && elementType.IsEnum) 
                size = DeSerializeEnumArray(property, obj, arrayBytes, index);
            return size;
        }
    }
}
