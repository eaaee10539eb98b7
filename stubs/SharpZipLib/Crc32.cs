// Stand-in for the old SharpZipLib namespace ICSharpCode.SharpZipLib.Checksums (a zip and checksum
// library): Crc32 hands on to the NuGet package SharpZipLib for the checksum itself.
namespace ICSharpCode.SharpZipLib.Checksums
{
    public class Crc32
    {
        readonly ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        public long Value { get { return crc.Value; } }
        public void Reset() { crc.Reset(); }
        public void Update(int value) { crc.Update(value); }
        public void Update(byte[] buffer) { crc.Update(buffer); }
        public void Update(byte[] buffer, int offset, int count) { crc.Update(new System.ArraySegment<byte>(buffer, offset, count)); }
    }
}
