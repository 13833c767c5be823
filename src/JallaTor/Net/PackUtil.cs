/*
 * Serializes values to and from a Packet by runtime type. It handles fixed primitives, strings,
 * Wrapper subclasses that encode themselves, and arrays. Unpack must be given the same types, in
 * the same order, that Pack wrote. CreatePacket writes an opcode and randCode header before the
 * arguments.
 */
using System;

namespace JallaTor.Net
{
	public class PackUtil
	{
		public static object Unpack(Type type, Packet pack)
		{
			if (type == typeof(int))
			{
				return pack.GetInt();
			}
			else if (type == typeof(long))
			{
				return pack.GetLong();
			}
			else if (type == typeof(short)) 
			{
				return pack.GetShort ();
			}
			else if (type == typeof(bool))
			{
				return pack.GetBool();
			}
			else if (type == typeof(float))
			{
				return pack.GetFloat();
			}
			else if (type == typeof(double))
			{
				return pack.GetDouble();
			}
			else if (type == typeof(string))
			{
				return pack.GetString();
			}
			else if (type.IsSubclassOf(typeof(Wrapper)))
			{
				// Activator.CreateInstance requires the Wrapper subclass to have a public
				// parameterless constructor.
				Wrapper val = Activator.CreateInstance(type) as Wrapper;
				val.Decode(pack);
				return val;
			}
			else if (type.IsArray)
			{
				// Arrays are written as a short count followed by each element: int[]{5,7} is
				// short 2, int 5, int 7.
				short length = pack.GetShort();
				Type elemType = type.GetElementType();
				Array array = Array.CreateInstance(elemType, length);
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(Unpack(elemType, pack), i);
				}
				return array;
			}
			// Any other type throws here, including enums and Wrapper itself, since IsSubclassOf
			// excludes the base class.
			throw new Exception("invalid packet argument type: " + type);
		}

		public static void Pack(Packet pack, object val)
		{
			Type type = val.GetType();
			if (type == typeof(int))
			{
				pack.PutInt((int)val);
			}
			else if (type == typeof(long))
			{
				pack.PutLong((long)val);
			}
			else if (type == typeof(short))
			{
				pack.PutShort((short)val);
			}
			else if (type == typeof(bool))
			{
				pack.PutBool((bool)val);
			}
			else if (type == typeof(float))
			{
				pack.PutFloat((float)val);
			}
			else if (type == typeof(double))
			{
				pack.PutDouble((double)val);
			}
			else if (type == typeof(string))
			{
				pack.PutString(val as string);
			}
			else if (type.IsSubclassOf(typeof(Wrapper)))
			{
				Wrapper wrapper = val as Wrapper;
				wrapper.Encode(pack);
			}
			else if (type.IsArray)
			{				
				Array array = (Array)val;
				if (array == null)
                {
					pack.PutShort(0);
                }
                else
                {				
					// The length is cast to short, so Pack routes it to PutShort, matching
					// GetShort in Unpack.
					Pack(pack, (short)array.Length);
					for (int i = 0; i < array.Length; i++)
					{
						Pack(pack, array.GetValue(i));
					}
				}
			}
			else
			{
				throw new Exception("invalid packet argument type:" + type);
			}
		}
		/// <summary>
		/// 在封包的前面加上opcode和randCode，供服务器使用{int16 opcode + int32 randCode + ...}
		/// </summary>
		public static Packet CreatePacket(short opcode, int randCode, object[] args)
		{
			Packet pack = new Packet();
			pack.PutShort(opcode);
			pack.PutInt(randCode);
			if (args != null)
			{
				for (int i = 0; i < args.Length; i++)
				{
					object val = args[i];
					// A null argument is logged and skipped, and nothing is written for it.
					if (val == null)
					{
						Common.Logger.LogError("CallServer, arg is null, opcode=" + opcode);
					}
					else
					{
						Pack(pack, val);
					}
				}
			}
			pack.Rewind();
			return pack;
		}
	}
}
