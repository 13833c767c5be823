/*
 * A growable byte buffer for building and reading network messages through one cursor. pos marks
 * where the next Put or Get acts, and size is the highest position written, so writes extend size
 * while reads only move pos. Numbers are converted with BitConverter, so they use the machine's
 * byte order, and strings carry a 16-bit UTF-8 byte-count prefix. After writing, Flip sets size to
 * the written length and rewinds pos so the same bytes can be read back.
 */
using System;using System.Text;
using JallaTor.Common;

namespace JallaTor.Net
{
    public class Packet
    {
		/// <summary>
		/// buffer.Length is the capacity; only the first size bytes hold data.
		/// </summary>
		protected byte[] buffer;
		protected int pos;
		protected int size;
		
		public Packet()
		{
			pos = 0;
			size = 0;
			buffer = new byte[NetDef.PACKET_DEFAULT_LEN];
		}

		public Packet(int length)
		{
            // length sets the initial capacity only; size starts at 0.
            SysUtil.Assert(length <= NetDef.PACKET_MAX_LEN, "init len is larger than max length: " + NetDef.PACKET_MAX_LEN);
			pos = 0;
			size = 0;
			buffer = new byte[length];
		}
		
		public Packet(Packet pck)
		{
			pos = 0;
			// Copies only the source's Size bytes, so the copy's capacity equals its size and its
			// cursor starts at 0 regardless of the source's position.
			buffer = new byte[pck.Size];
			System.Array.Copy(pck.Buffer, 0, buffer, 0, pck.Size);
			size = pck.Size;
		}
		
		public Packet(byte[] bytes)
		{
            SysUtil.Assert(bytes.Length <= NetDef.PACKET_MAX_LEN, "byte array is larger than max length: " + NetDef.PACKET_MAX_LEN);
			pos = 0;
			buffer = new byte[bytes.Length];
			System.Array.Copy(bytes, buffer, bytes.Length);
			size = bytes.Length;
		}
		
		public Packet(byte[] bytes, int length)
		{
            SysUtil.Assert(length <= NetDef.PACKET_MAX_LEN, "byte data is larger than max length: " + NetDef.PACKET_MAX_LEN);
			pos = 0;
			buffer = new byte[length];
			System.Array.Copy(bytes, buffer, length);
			size = length;
		}
		
		public Packet(byte[] bytes, int index, int length)
		{
            SysUtil.Assert(length <= NetDef.PACKET_MAX_LEN, "byte data is larger than max length: " + NetDef.PACKET_MAX_LEN);
            SysUtil.Assert(index >= 0, "index is less than zero");
			pos = 0;
			buffer = new byte[length];
			System.Array.Copy(bytes, index, buffer, 0, length);
			size = length;
		}
		
		public int Position
		{
			get { return pos; }
			set { pos = value; }
		}
		
		public int Size
		{
			get { return size; }
		}
		
		public int Capability
		{
			get { return buffer.Length; }
		}
		
		public int Remaining
		{
			get { return size - pos; }
		}
		
		public byte[] Buffer
		{
			get { return buffer; }
		}
		
		/// <summary>
		/// Example: after PutInt on an empty packet pos is 4; Flip makes size 4 and pos 0, ready
		/// for GetInt.
		/// </summary>
		public void Flip()
		{
			size = pos;
			pos = 0;
		}
		
		public void Rewind()
		{
			pos = 0;
		}
		
		public void Clear()
		{
			pos = 0;
			size = 0;
		}
		
		public bool End()
		{
			return pos == size;
		}
		
		public byte[] GetData()
		{
			byte[] data = new byte[size];
			System.Array.Copy(buffer, data, size);
			return data;
		}
		
		public void PutBytes(byte[] bytes)
		{
			EnsureCapacity(bytes.Length);
			System.Array.Copy(bytes, 0, buffer, pos, bytes.Length);
			pos += bytes.Length;
			if (size < pos) size = pos;
		}
		
		public void GetBytes(byte[] dest)
		{
			GetBytes(dest, 0, dest.Length);
		}

		public void GetBytes(byte[] dest, int start, int length)
		{
			// Advances pos by length; the read is bounded by the buffer array, not by size.
			System.Array.Copy(buffer, pos, dest, start, length);
			pos += length;
		}
		
		public void PutBool(bool value)
		{
			EnsureCapacity(1);
			// BitConverter writes a bool as a single byte.
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}
		
		public bool GetBool()
		{
			bool value = System.BitConverter.ToBoolean(buffer, pos);
			pos += 1;
			return value;
		}
		
		public void PutShort(short value)
		{
			EnsureCapacity(2);
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}
		
		public short GetShort()
		{
			short value = System.BitConverter.ToInt16(buffer, pos);
			pos += 2;
			return value;
		}
		
		public void PutInt(int value)
		{
			EnsureCapacity(4);
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}

        /// <summary>
        /// Overwrites four bytes at a fixed offset without moving pos or changing size; RPCMgr uses
        /// it at offset 2 to restamp the int that follows the 2-byte opcode.
        /// </summary>
        public void ReplaceInt(int offset, int value)
        {
            EnsureCapacity(offset + 4);
            byte[] byteValue = System.BitConverter.GetBytes(value);
            System.Array.Copy(byteValue, 0, buffer, offset, byteValue.Length);
        }

		public int GetInt()
		{
			int value = System.BitConverter.ToInt32(buffer, pos);
			pos += 4;
			return value;
		}
		
		public void PutLong(long value)
		{
			EnsureCapacity(8);
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}
		
		public  long GetLong()
		{
			long value = System.BitConverter.ToInt64(buffer, pos);
			pos += 8;
			return value;
		}
		
		public void PutFloat(float value)
		{
			EnsureCapacity(4);
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}
		
		public float GetFloat()
		{
			float value = System.BitConverter.ToSingle(buffer, pos);
			pos += 4;
			return value;
		}
		
		public void PutDouble(double value)
		{
			EnsureCapacity(8);
			byte[] byteValue = System.BitConverter.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}

		public double GetDouble()
		{
			double value = System.BitConverter.ToDouble(buffer, pos);
			pos += 8;
			return value;
		}
		
		public void PutString(string value)
		{
			if (value == null) value = string.Empty;
            // The count is the UTF-8 byte length, not the character count, and is cast to short,
            // so the prefix holds at most 32767.
            short byteLength = (short)System.Text.Encoding.UTF8.GetByteCount(value);
            // Room for the 2-byte prefix and the text is reserved at once, so the PutShort below
            // does not reallocate.
            EnsureCapacity(2 + byteLength);
			PutShort(byteLength);
			byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(value);
			System.Array.Copy(byteValue, 0, buffer, pos, byteValue.Length);
			pos += byteValue.Length;
			if (size < pos) size = pos;
		}
		
        public string GetString()
        {
            short byteLength = GetShort();
            // A null or empty string was written as a zero prefix and reads back as empty.
            if (byteLength == 0)
            {
                return string.Empty;
            }
            string value = System.Text.Encoding.UTF8.GetString(buffer, pos, byteLength);
            pos += byteLength;
            return value;
        }

		/// <summary>
		/// Grows only when the bytes left after Position are fewer than the increment. The new
		/// capacity is the larger of the needed size and double the current capacity, capped at
		/// PACKET_MAX_LEN. For example, capacity 64, pos 60 and an 8-byte write need 68 and get
		/// 128. Only the first size bytes are carried over.
		/// </summary>
		private void EnsureCapacity(int increament)
		{
			if (Capability - Position >= increament) return;
			
			int newSize = Position + increament;
            SysUtil.Assert(newSize <= NetDef.PACKET_MAX_LEN, "required buffer is too long to pck max length: " + NetDef.PACKET_MAX_LEN);
			int allocateSize = newSize > Capability * 2 ? newSize : Capability * 2;
            allocateSize = allocateSize > NetDef.PACKET_MAX_LEN ? NetDef.PACKET_MAX_LEN : allocateSize;
			byte[] newBuf = new byte[allocateSize];
			System.Array.Copy(buffer, newBuf, size);
			buffer = newBuf;
		}
    }
}
