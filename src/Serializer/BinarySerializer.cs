/*
 * Saves objects to files, loads them back and deep-copies them, all with BinaryFormatter and
 * without changing the bytes.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Jalbetor.Serializer
{
    public class BinarySerializer
    {
        /// <summary>
        /// 将对象序列化存储到文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="obj"></param>
        public static void SaveToBinaryFile(string path, object obj)
        {
            try
            {
                // FileMode.Create overwrites an existing file; the object's type and everything it
                // references must be marked serializable.
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter binFmt = new BinaryFormatter();
                    binFmt.Serialize(file, obj);
                    file.Close();
                }
            }
            catch (Exception e1)
            {
                throw e1;
            }
        }
        /// <summary>
        /// 从二进制文件载入对象
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static object LoadBinaryFile(string path)
        {
            object obj;
            // The stream is opened before the try, so a missing file throws without reaching the
            // finally.
            FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                BinaryFormatter binFmt = new BinaryFormatter();
                obj = binFmt.Deserialize(file);
                return obj;
            }
            catch (Exception e1)
            {
                throw e1;
            }
            finally
            {
                file.Close();
            }
        }

        /// <summary>
        /// 序列化克隆对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T ObjectClone<T>(T obj)
        {
            // The clone is a deep copy of everything reachable from obj, made by serializing into
            // memory and rewinding to position 0 before reading it back.
            MemoryStream ms = new MemoryStream();
            var bf = new BinaryFormatter();
            bf.Serialize(ms, obj);
            ms.Position = 0;
            T result = (T)bf.Deserialize(ms);
            ms.Close();
            return result;
        }
    }
}
