/*
 * Compresses and decompresses streams and files with the LZMA encoder and decoder. The compressed
 * layout is the encoder's property bytes, an 8-byte uncompressed length, then the encoded data;
 * DecompressFileLZMA reads 5 property bytes and the length back in that order. streamToReader
 * decompresses an entire input into a MemoryStream and returns a BinaryReader over it, so the
 * whole uncompressed data sits in memory next to its source.
 */
using System;
using System.IO;
using SevenZip.Compression.LZMA;
using UnityEngine;

/// <summary>
/// 前后两个流会占用较多的内存
/// </summary>
public class SevenZipHelper {

    /// <summary>
    /// 压缩之后写进磁盘
    /// </summary>
    public static void zipToFile(Stream stream,string fileName,bool autoDispose = true)
    {
        // Rewinding makes the whole stream get compressed regardless of earlier writes, and
        // requires a seekable stream.
        stream.Position = 0;
        using (var fStream = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        {
            CompressFileLZMA(stream, fStream);

            // The source is disposed only when autoDispose is true; the output file is closed when
            // the using block ends.
            if (autoDispose)
                stream.Dispose();
        }
    }

    /// <summary>
    /// 压缩之后写进当前文件流
    /// </summary>
    public static void zipToFileStream(Stream stream, FileStream fileStream)
    {
        stream.Position = 0;
        // Errors are logged and not rethrown, and the caller's fileStream stays open.
        try
        {
            CompressFileLZMA(stream, fileStream);
        }
        catch
        {
            Debug.LogError("Error in Write to File!");
        }
    }

    public static BinaryReader byteArrayToReader(byte[] byteArray)
    {
        MemoryStream mStream = new MemoryStream(byteArray);
        return streamToReader(mStream);
    }

    public static BinaryReader fileStreamToReader(FileStream fStream)
    {
        return streamToReader(fStream);
    }

    /// <summary>
    /// 内存流解压缩之后生成reader
    /// </summary>
    public static BinaryReader streamToReader(Stream stream)
    {
        // The MemoryStream grows as the decoder writes into it.
        MemoryStream mStream=new MemoryStream();
        DecompressFileLZMA(stream, mStream);
        // Rewinds so the returned reader starts at the first decompressed byte instead of at the
        // end.
        mStream.Position = 0;
        return new BinaryReader(mStream);
    }

    #region LZMA ZIP/UNZIP_FILE
    /// <summary>
    /// Opens both files, compresses, then closes output before input.
    /// </summary>
    public static void CompressFileLZMA(string inFile, string outFile)
    {
        FileStream input = new FileStream(inFile, FileMode.Open);
        FileStream output = new FileStream(outFile, FileMode.Create);

        CompressFileLZMA(input, output);

        output.Close();
        input.Close();
    }

    public static void CompressFileLZMA(Stream input, Stream output)
    {
        // The encoder is used with its default properties, none are set here.
        Encoder coder = new Encoder();

        // for dec mode Write the decoder properties
        coder.WriteCoderProperties(output);

        // Write the decompressed file size.
        output.Write(BitConverter.GetBytes(input.Length), 0, 8);

        // Encode the file.
        coder.Code(input, output, input.Length, -1, null);
    }

    public static void DecompressFileLZMA(string inFile, string outFile)
    {
        FileStream input = new FileStream(inFile, FileMode.Open);
        FileStream output = new FileStream(outFile, FileMode.Create);

        DecompressFileLZMA(input, output);

        output.Close();
        input.Close();
    }

    public static void DecompressFileLZMA(Stream input, Stream output)
    {
        // The decoder must receive the same properties the encoder wrote before it can decode.
        Decoder coder = new Decoder();

        // Read the decoder properties
        // dec mode 从文件读取coder properties
        byte[] properties = new byte[5];
        input.Read(properties, 0, 5);
        // Read in the decompress file size.
        byte[] fileLengthBytes = new byte[8];
        input.Read(fileLengthBytes, 0, 8);
        // The length is read with machine byte order, the same order BitConverter.GetBytes used
        // when compressing.
        long fileLength = BitConverter.ToInt64(fileLengthBytes, 0);

        coder.SetDecoderProperties(properties);
        // Decoding stops once fileLength bytes have been written to output.
        coder.Code(input, output, input.Length, fileLength, null);
    }
    #endregion
}
