/*
 * Persists objects as BinaryFormatter bytes, either plain (SerialToFile, GetOjbFromFile) or
 * encoded by reversing the byte order and inverting every bit (SaveToBinaryFileXOR,
 * LoadBinaryFileXOR). All methods share one static formatter that is created on demand and cleared
 * after each load. Writes go through a temporary file that is then moved over the target. Encoded
 * loads restrict which types may be restored through OwnTypesBinder, and both load methods return
 * null instead of throwing on bad data.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Jalbetor.Serializer
{
    public class BinarySerializerXOR
    {
        /// <summary>
        /// Shared by every method. Serialization creates it and leaves it set; each load reuses it
        /// if present and then resets it to null, so the binder set for one encoded load does not
        /// carry into later calls.
        /// </summary>
        private static BinaryFormatter Formatter;
        //保存对象到文件
        public static bool SerialToFile(string filename, object obj)
        {
            //判断是否序列化
            if (!obj.GetType().IsSerializable)
            {
                throw new Exception("对象未标记序列化");
            }
            // A null obj throws NullReferenceException at GetType in the check above.
            var data = GetBytesFromObj(obj);
            return WriteFile(filename, data);
        }

        /// <summary>
        /// 从文件中读取对象
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static object GetOjbFromFile(string filename)
        {
            // Returns null for a missing file and for any deserialization error; no binder is set
            // on this path.
            if (!File.Exists(filename)) return null;
            object result = null;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if (Formatter == null) Formatter = new BinaryFormatter();
                try
                {
                    result = Formatter.Deserialize(fs);
                }
                catch
                {
                    result = null;
                }
                finally
                {
                    Formatter = null;
                    fs.Close();
                }
                return result;
            }
        }

        /// <summary>
        /// 将对象序列化,压缩保存
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns></returns>
        public static bool SaveToBinaryFileXOR(string filename, object obj)
        {
            //判断是否序列化
            if (!obj.GetType().IsSerializable)
            {
                throw new Exception("对象未标记序列化");
            }
            var data = GetBytesFromObj(obj);
            // Example: bytes 01 02 reverse to 02 01 and invert to FD FE; LoadBinaryFileXOR inverts
            // them back to 02 01 and reverses them to 01 02.
            ReverseXor(data);
            return WriteFile(filename, data);
        }

        /// <summary>
        /// 从压缩文件中读取并反序列化
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static object LoadBinaryFileXOR(string filename)
        {
            // A missing file gives null; otherwise the whole file is read into memory and decoded
            // in place before deserializing.
            if (!File.Exists(filename)) return null;
            object result = null;
            var arrIn = File.ReadAllBytes(filename);
            XorReverse(arrIn);
            using (MemoryStream ms = new MemoryStream(arrIn))
            {
                if (Formatter == null) Formatter = new BinaryFormatter();
                // A type the binder rejects, or one Type.GetType cannot find, throws inside
                // Deserialize, and the catch turns that into null.
                Formatter.Binder = new OwnTypesBinder();
                try
                {
                    result = Formatter.Deserialize(ms);
                }
                catch
                {
                    result = null;
                }
                finally
                {
                    Formatter = null;
                    ms.Close();
                }
                return result;
            }
        }
        //从对象获得字节流
        private static byte[] GetBytesFromObj(object obj)
        {
            byte[] result = null;
            if (Formatter == null) Formatter = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                Formatter.Serialize(ms, obj);
                result = ms.ToArray();
            }
            return result;
        }
        //先反转再异或
        private static void ReverseXor(Byte[] arr)
        {
            Array.Reverse(arr);
            // XOR with 0xFF flips every bit and undoes itself, so applying it twice restores the
            // byte.
            for (int i = 0; i <= arr.Length - 1; i++)
            {
                arr[i] = (byte)(arr[i] ^ 0xFF);
            }
        }
        //先异或再反转
        private static void XorReverse(Byte[] arr)
        {
            for (int i = 0; i <= arr.Length - 1; i++)
            {
                arr[i] = (byte)(arr[i] ^ 0xFF);
            }
            Array.Reverse(arr);
        }
        //只还原程序自身的类型，拒绝框架中的类型，防止非法文件借反序列化执行代码
        private class OwnTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                // Rejects types from the assembly that defines object and from any GAC assembly,
                // so only types from other loaded assemblies can be restored.
                if (type.Assembly == typeof(object).Assembly || type.Assembly.GlobalAssemblyCache)
                {
                    throw new SerializationException("不允许的类型：" + type);
                }
                return type;
            }
        }
        private static bool WriteFile(string filename, byte[] arr)
        {
            // Writing to a temp file first means a failed write leaves the target untouched.
            string tempFileName = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(tempFileName, arr);
            if (!System.IO.File.Exists(tempFileName)) return false;
            if (System.IO.File.Exists(filename))
            {
                // If the target cannot be deleted, the method returns false and the temp file
                // stays behind.
                try { System.IO.File.Delete(filename); }
                catch { return false; }
            }
            System.IO.File.Move(tempFileName, filename);
            // Returns whether the target exists after the move.
            return File.Exists(filename);
        }
    }
}
