// Stand-in for com.google.zxing.qrcode.QRCodeReader (the old C# port of ZXing): decodes a QR
// code from a top-down, row-major 8-bit luminance buffer; the decoding is done by ZXing.Net.
using System;

namespace com.google.zxing.qrcode
{
    public sealed class QRCodeReader
    {
        private readonly global::ZXing.QrCode.QRCodeReader reader = new global::ZXing.QrCode.QRCodeReader();

        public Result decode(sbyte[] luminance, int width, int height)
        {
            if (luminance == null)
            {
                throw new ArgumentNullException("luminance");
            }
            if (width <= 0 || height <= 0 || luminance.Length < width * height)
            {
                throw new ArgumentException("The luminance buffer does not hold width * height values.");
            }
            byte[] bytes = new byte[width * height];
            Buffer.BlockCopy(luminance, 0, bytes, 0, bytes.Length);
            global::ZXing.LuminanceSource source = new global::ZXing.PlanarYUVLuminanceSource(bytes, width, height, 0, 0, width, height, false);
            global::ZXing.BinaryBitmap bitmap = new global::ZXing.BinaryBitmap(new global::ZXing.Common.HybridBinarizer(source));
            global::ZXing.Result result = reader.decode(bitmap);
            // ZXing.Net gives null when it finds no code, where the old port threw
            // ReaderException, as done here.
            if (result == null)
            {
                throw new ReaderException("No QR code found in the image.");
            }
            return new Result(result.Text);
        }
    }
}
