// Stand-in for the LZMA SDK for C# (SevenZip.Compression.LZMA.Encoder): writes the 5 LZMA
// property bytes and a raw LZMA stream without end marker; the coding is done by SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private const int BufferSize = 1 << 16;

        private readonly LzmaEncoderProperties properties = new LzmaEncoderProperties(false);

        public void WriteCoderProperties(Stream outStream)
        {
            byte[] bytes;
            using (LzmaStream probe = new LzmaStream(properties, false, Stream.Null))
            {
                bytes = probe.Properties;
            }
            outStream.Write(bytes, 0, 5);
        }

        /// <summary>
        /// The progress argument is never called, unlike the LZMA SDK encoder, which reports sizes
        /// through ICodeProgress.SetProgress while coding.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            long processed = 0;
            byte[] buffer = new byte[BufferSize];
            using (LzmaStream lzma = new LzmaStream(properties, false, outStream))
            {
                while (inSize < 0 || processed < inSize)
                {
                    int wanted = inSize < 0 ? buffer.Length : (int)Math.Min(buffer.Length, inSize - processed);
                    int read = inStream.Read(buffer, 0, wanted);
                    if (read <= 0)
                    {
                        break;
                    }
                    lzma.Write(buffer, 0, read);
                    processed += read;
                }
            }
        }
    }
}
