// Stand-in for the LZMA SDK for C# (SevenZip.Compression.LZMA.Decoder): decodes a raw LZMA
// stream given its 5 property bytes; the coding is done by SharpCompress.
using System.IO;

namespace SevenZip.Compression.LZMA
{
    public class Decoder
    {
        private readonly SharpCompress.Compressors.LZMA.Decoder decoder = new SharpCompress.Compressors.LZMA.Decoder();

        public void SetDecoderProperties(byte[] properties)
        {
            decoder.SetDecoderProperties(properties);
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            if (outSize == 0)
            {
                return;
            }
            decoder.Code(inStream, outStream, inSize, outSize, null);
        }
    }
}
