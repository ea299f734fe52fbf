// Stand-in for UnityEngine.WWWForm (Unity 4 API), headless: form fields encoded as multipart/form-data when a binary field is present, else as application/x-www-form-urlencoded.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only string and binary fields are offered in this stub, whereas Unity's WWWForm also has
    /// AddField overloads that take an int value or an Encoding.
    /// </summary>
    public sealed class WWWForm
    {
        private static readonly char[] BoundaryChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();

        private readonly List<string> fieldNames = new List<string>();
        private readonly List<byte[]> fieldData = new List<byte[]>();
        private readonly List<string> fileNames = new List<string>();
        private readonly List<string> contentTypes = new List<string>();
        private readonly string boundary;
        private bool containsFiles;

        public WWWForm()
        {
            System.Random random = new System.Random();
            char[] chars = new char[40];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = BoundaryChars[random.Next(BoundaryChars.Length)];
            }
            boundary = new string(chars);
        }

        public void AddField(string fieldName, string value)
        {
            fieldNames.Add(fieldName);
            // A null value becomes an empty field in this stub, whereas Unity's AddField hands the
            // string to Encoding.GetBytes, which throws ArgumentNullException on null.
            fieldData.Add(Encoding.UTF8.GetBytes(value ?? string.Empty));
            fileNames.Add(null);
            contentTypes.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            containsFiles = true;
            fieldNames.Add(fieldName);
            fieldData.Add(contents ?? new byte[0]);
            fileNames.Add(fileName ?? fieldName + ".dat");
            contentTypes.Add(mimeType ?? "application/octet-stream");
        }

        public Hashtable headers
        {
            get
            {
                Hashtable h = new Hashtable();
                h["Content-Type"] = containsFiles
                    ? "multipart/form-data; boundary=\"" + boundary + "\""
                    : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    if (containsFiles)
                    {
                        for (int i = 0; i < fieldNames.Count; i++)
                        {
                            StringBuilder head = new StringBuilder();
                            head.Append("--").Append(boundary).Append("\r\n");
                            head.Append("Content-Type: ").Append(contentTypes[i]).Append("\r\n");
                            head.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append("\"");
                            if (fileNames[i] != null)
                            {
                                head.Append("; filename=\"").Append(fileNames[i]).Append("\"");
                            }
                            head.Append("\r\n\r\n");
                            Write(stream, Encoding.UTF8.GetBytes(head.ToString()));
                            Write(stream, fieldData[i]);
                            Write(stream, Encoding.UTF8.GetBytes("\r\n"));
                        }
                        Write(stream, Encoding.UTF8.GetBytes("--" + boundary + "--"));
                    }
                    else
                    {
                        for (int i = 0; i < fieldNames.Count; i++)
                        {
                            string pair = (i > 0 ? "&" : string.Empty)
                                + WWW.EscapeURL(fieldNames[i]) + "="
                                + WWW.EscapeURL(Encoding.UTF8.GetString(fieldData[i]));
                            Write(stream, Encoding.UTF8.GetBytes(pair));
                        }
                    }
                    return stream.ToArray();
                }
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
