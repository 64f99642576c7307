/*
 * Parses a byte stream of type-length-value records into typed struct objects. On first use, the
 * static constructor scans this assembly for concrete classes that implement IFwTlvTypeStruct and
 * carry FwTlvTypeAttribute, and maps each TLV type to its class. GetAllTlvStructs walks the
 * records in order. It skips types the enum does not define and builds an instance for each mapped
 * type by passing the payload bytes to that class's constructor. Errors are logged rather than
 * thrown, so callers get whatever was parsed up to the failure.
 */
using Evdaren.Data.Tlv.Parser.Collection;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Logger.Core.Log;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Parser
{
	public class TlvDataParser : ITlvDataParser
	{
		private static readonly Dictionary<FwTlvTypes, Type> AllStructTypesMap;

		public static ITlvDataParser CreateNew()
		{
			return new TlvDataParser();
		}

		static TlvDataParser()
		{
			AllStructTypesMap = new Dictionary<FwTlvTypes, Type>();
			var allStructsTypes = Assembly.GetExecutingAssembly().GetTypes()
				.Where(t => t.IsClass && !t.IsAbstract && typeof(IFwTlvTypeStruct).IsAssignableFrom(t))
				.ToList();

			allStructsTypes.ForEach(type =>
			{
				if(type.GetCustomAttribute<FwTlvTypeAttribute>() is FwTlvTypeAttribute typesAttribute)
					AllStructTypesMap[typesAttribute.TlvType] = type;
			});
		}

		internal TlvDataParser() { }

		public IFwTlvStructsCollection GetAllTlvStructs(IEnumerable<byte> tlvData)
		{
			IFwTlvStructsCollection GetEmptyStructsCollection()
			{
				return FwTlvStructsCollection.Empty();
			}
			// Null or empty input, or an empty type map, gives the shared empty collection.
			if (tlvData == null || !tlvData.Any())
			{
				return GetEmptyStructsCollection();
			}

			if (!AllStructTypesMap.Any())
			{
				return GetEmptyStructsCollection();
			}

			var bytes = tlvData.ToArray();
			var structs = new List<IFwTlvTypeStruct>();
			int index = 0;

			try
			{
				while (index < bytes.Length)
				{
					// Each record starts with a 4-byte type and a 4-byte size, read in the
					// platform's byte order. Type 7 with size 3, followed by 3 payload bytes,
					// moves index from 0 to 4, then to 8, then past the payload to 11.
					int type = BitConverter.ToInt32(bytes, index);
					index += 4;

					// If fewer than 4 bytes remain at either read, BitConverter throws. The catch
					// below then logs it and keeps the structs parsed so far.
					int size = BitConverter.ToInt32(bytes, index);
					index += 4;

					// A negative size ends parsing, and the structs read so far are still
					// returned.
					if (size < 0)
					{
						break;
					}

					// The local function captures index and size, so both the skip path and the
					// normal path move to the next record header.
					void SkipPayload()
					{
						index += size;
					}

					if (!Enum.IsDefined(typeof(FwTlvTypes), type))
					{
						SkipPayload();
						continue;
					}

					// Take yields fewer bytes when the payload runs past the end of the buffer, so
					// the struct class receives a truncated array.
					var structData = bytes
						.Skip(index)
						.Take(size);

					var tlvStruct = GetTlvStruct((FwTlvTypes)type, structData);

					// A mapped type whose construction failed returns null and is left out.
					if (tlvStruct != null)
					{
						structs.Add(tlvStruct);
					}

					SkipPayload();
				} 
			}
			catch (Exception e)
			{
				InternalLog.LogError(e.ToString());
			}

			return new FwTlvStructsCollection(structs);
		}

		public IFwTlvTypeStruct GetTlvStruct(int type, IEnumerable<byte> structData)
		{
			if (structData == null || !structData.Any())
			{
				return null;
			}

			// An int that is not a defined FwTlvTypes value gives null before any lookup in the
			// map.
			if (!Enum.IsDefined(typeof(FwTlvTypes), type))
			{
				return null;
			}

			return GetTlvStruct((FwTlvTypes)type, structData);
		}

		private static IFwTlvTypeStruct GetTlvStruct(FwTlvTypes fwTlvType, IEnumerable<byte> structData)
		{
			// A type the enum defines but no class claims also gives null.
			if (!AllStructTypesMap.ContainsKey(fwTlvType))
			{
				return null;
			}

			return CreateFwTypeStruct(fwTlvType, structData);
		}

		private static IFwTlvTypeStruct CreateFwTypeStruct(FwTlvTypes type, IEnumerable<byte> structData)
		{
			try
			{
				var structType = AllStructTypesMap[type];
				InternalLog.LogDebug("Going to create " + structType.FullName + " type instance...");
				// The payload is passed as a single byte[] argument, and public and non-public
				// constructors are both considered. Any constructor failure is logged below, and
				// null is returned.
				var instance = Activator.CreateInstance(structType, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null,  new object[] { structData.ToArray() }, null) as IFwTlvTypeStruct;
				InternalLog.LogDebug("Successfully created " + structType.FullName + " type instance.");
				return instance;
			}
			catch (Exception e)
			{
				InternalLog.LogError(e.ToString());
				return null;
			}
		}
	}
}
