/*
 * xUnit tests of the serializers, each run in a fresh temporary directory. They round-trip a small
 * Sample object through BinarySerializer, through BinarySerializerXOR in both its XOR and plain
 * forms, and through XmlSerializer. They also fix the error behaviour: BinarySerializer lets
 * framework exceptions through, while BinarySerializerXOR throws a plain Exception for unmarked
 * types and returns null for missing or unreadable files.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Jalbetor.Serializer;
using Xunit;

namespace Jalbetor.Tests
{
    [Serializable]
    public class Sample
    {
        /// <summary>
        /// Name holds non-ASCII text, so the round trips also check that such text survives.
        /// </summary>
        public string Name;
        public int Count;
    }

    //未标记序列化
    public class Unmarked
    {
    }

    public class SerializerTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly Sample _sample = new Sample { Name = "名称", Count = 3 };

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(_dir, name);
        }

        private void AssertSample(object obj)
        {
            Sample sample = Assert.IsType<Sample>(obj);
            Assert.Equal(_sample.Name, sample.Name);
            Assert.Equal(_sample.Count, sample.Count);
        }

        [Fact]
        public void BinaryRoundTripAndClone()
        {
            BinarySerializer.SaveToBinaryFile(PathOf("a.bin"), _sample);
            AssertSample(BinarySerializer.LoadBinaryFile(PathOf("a.bin")));
            Sample clone = BinarySerializer.ObjectClone(_sample);
            // ObjectClone must return a distinct object whose fields equal the original's.
            Assert.NotSame(_sample, clone);
            AssertSample(clone);
        }

        [Fact]
        public void BinaryErrors()
        {
            Assert.Throws<SerializationException>(() => BinarySerializer.SaveToBinaryFile(PathOf("u.bin"), new Unmarked()));
            Assert.Throws<FileNotFoundException>(() => BinarySerializer.LoadBinaryFile(PathOf("missing.bin")));
        }

        [Fact]
        public void XorAndPlainRoundTrip()
        {
            Assert.True(BinarySerializerXOR.SaveToBinaryFileXOR(PathOf("x.zip"), _sample));
            Assert.True(BinarySerializerXOR.SerialToFile(PathOf("p.bin"), _sample));
            AssertSample(BinarySerializerXOR.LoadBinaryFileXOR(PathOf("x.zip")));
            AssertSample(BinarySerializerXOR.GetOjbFromFile(PathOf("p.bin")));
            //XOR 格式：明文字节反转后逐字节异或 0xFF
            byte[] plain = File.ReadAllBytes(PathOf("p.bin"));
            // For example, plain bytes 01 02 are reversed to 02 01, then XORed with 0xFF to give
            // FD FE.
            Assert.Equal(plain.Reverse().Select(b => (byte)(b ^ 0xFF)), File.ReadAllBytes(PathOf("x.zip")));
        }

        [Fact]
        public void XorErrors()
        {
            // Assert.Throws demands exactly System.Exception, so a derived exception type would
            // fail the test.
            Assert.Equal("对象未标记序列化", Assert.Throws<Exception>(() => BinarySerializerXOR.SaveToBinaryFileXOR(PathOf("u.zip"), new Unmarked())).Message);
            Assert.Equal("对象未标记序列化", Assert.Throws<Exception>(() => BinarySerializerXOR.SerialToFile(PathOf("u.bin"), new Unmarked())).Message);
            // Unlike BinarySerializer, which throws FileNotFoundException, the XOR and plain
            // loaders return null for a missing file.
            Assert.Null(BinarySerializerXOR.LoadBinaryFileXOR(PathOf("missing.zip")));
            Assert.Null(BinarySerializerXOR.GetOjbFromFile(PathOf("missing.bin")));
            File.WriteAllText(PathOf("bad.zip"), "not serialized");
            Assert.Null(BinarySerializerXOR.LoadBinaryFileXOR(PathOf("bad.zip")));
            Assert.Null(BinarySerializerXOR.GetOjbFromFile(PathOf("bad.zip")));
            //XOR 文件中框架的类型不还原
            BinarySerializerXOR.SaveToBinaryFileXOR(PathOf("v.zip"), new Version(1, 2));
            Assert.Null(BinarySerializerXOR.LoadBinaryFileXOR(PathOf("v.zip")));
        }

        [Fact]
        public void XmlRoundTripAndMissingFile()
        {
            XmlSerializer.SaveToXml(PathOf("a.xml"), _sample, null);
            AssertSample(XmlSerializer.LoadFromXml(PathOf("a.xml"), typeof(Sample)));
            // A missing XML file gives null rather than an exception.
            Assert.Null(XmlSerializer.LoadFromXml(PathOf("missing.xml"), typeof(Sample)));
        }
    }
}
