/*
 * Uploads files or streams to a URL as multipart POST requests, one request per fixed-size chunk,
 * with a retry loop for each chunk. The array overload of UploadFile passes each file to the
 * single-file overload. That overload counts chunks, writes name, chunk and chunks fields into the
 * form dictionary, and calls UploadFile_core for each chunk in order, stopping at the first
 * failure. UploadFile_core writes the form fields, a file part and the chunk's bytes, then reads
 * the response into the FormFile's Result and Success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

/// <summary>
/// Convenience class to upload to PlUpload
/// </summary>
public class PlUploadClient
{
    /// <summary>
    /// Holds either a path or a stream as the source; the upload writes its outcome into Success
    /// and Result.
    /// </summary>
    public class FormFile
    {
        public String FilePath;
        public Stream Stream;
        public String FileName;

        public bool Success;
        public String Result;

        public FormFile(String FilePath)
        {
            this.FilePath = FilePath;
            // FileName is sent as the "name" form field; the file part itself always uses the
            // class's fixed filename.
            FileName = Path.GetFileName(FilePath);
        }
        public FormFile(Stream Stream)
        {
            this.Stream = Stream;
            FileName = "binary.dat";
        }

        public bool isFile()
        {
            return FilePath != null;
        }
    }

    /// <summary>
    /// 512 KiB, that is 524288 bytes per request.
    /// </summary>
    public const int ChunkSizeDefault = 512*1024;
    public const int RetryCountDefault = 3;

    public const String Name = "file";
    public const String FileName = "blob";
    public const String ContentType = "application/octet-stream";

    /// <summary>
    /// Try to upload files
    /// </summary>
    public static bool UploadFile(String url, FormFile[] formFiles, int chunkSize = ChunkSizeDefault, int retryCount = RetryCountDefault, 
                                    System.Collections.Generic.Dictionary<string, String> formContent = null, 
                                    System.Collections.Generic.Dictionary<String, String> headerItems = null)
    {
        // Keeps going after a failed file, so every file is tried; an empty array returns true.
        int uploadedCount = 0;
        
        for(int i = 0; i < formFiles.Length; ++i)
        {
            if(UploadFile(url, formFiles[i], chunkSize, retryCount, formContent, headerItems))
                ++uploadedCount;
        }

        return uploadedCount == formFiles.Length;
    }

	public static bool UploadFile(String url, 
	                              FormFile formFile,
	                              int chunkSize = ChunkSizeDefault,
	                              int retryCount = RetryCountDefault,
	                              System.Collections.Generic.Dictionary<string, String> formContent = null,
	                              System.Collections.Generic.Dictionary<String, String> headerItems = null)
	{
		long length;
		
		if (formFile.FilePath != null)
		{
			FileInfo might_exist = new FileInfo(formFile.FilePath);
			if (!might_exist.Exists)
			{
				formFile.Success = false;
				// A missing file fails without sending any request.
				formFile.Result = "FileNotExist";
				return false;
			}
			length = might_exist.Length;
		}
		else
		{
			length = formFile.Stream.Length;
		}
		
		double chunk = (double)length / (double)chunkSize;
		
		// A length of 1,200,000 bytes gives 1,200,000 / 524288 ≈ 2.29, rounded up to 3 chunks; a
		// zero length gives 0 chunks, so no request is made and the method returns true.
		int chunks = (int)Math.Ceiling(chunk);
		
		int uploadedChunksNum = 0;

		for (int whichChunk = 0; whichChunk < chunks; ++whichChunk)
		{
			Dictionary<string, String> formContent_new;
			
			if (formContent != null)
			{
				// The caller's dictionary is reused, so it gains the name, chunk and chunks
				// entries and keeps them after the call.
				formContent_new = formContent;
			}
			else
			{
				formContent_new = new Dictionary<string, string>();
			}
			
			// Overwriting, not adding, lets the same dictionary be reused for each chunk and each
			// file.
			addUniqueParam(formContent_new, "name", formFile.FileName);
			addUniqueParam(formContent_new, "chunk", whichChunk.ToString());
			addUniqueParam(formContent_new, "chunks", chunks.ToString());
			
			bool upload_done = UploadFile_core(url, formFile, whichChunk, chunkSize, retryCount, formContent_new, headerItems);
			
			if (upload_done)
			{
				++uploadedChunksNum;
			}
			else
			{
				// Later chunks are not sent once one fails, so the count falls short and false is
				// returned.
				break;
			}
		}

		return  (uploadedChunksNum == chunks) ;
	}
	static void addUniqueParam(Dictionary<string, String> formContent, string key, string value)
	{
		if(formContent.ContainsKey(key))
		{
			formContent[key] = value;
		}
		else
		{
			formContent.Add(key, value);
		}
	}
    private static bool UploadFile_core(String url, FormFile formFile, int whichChunk, int chunkSize, int retryCount,
                                        System.Collections.Generic.Dictionary<string, String> formContent,
                                        System.Collections.Generic.Dictionary<String, String> headerItems)
    {
       
        // With retryCount zero or less no request is made, and the method returns formFile.Success
        // as it already stands, possibly from an earlier chunk.
        for (int retryTime = 0; retryTime<retryCount; retryTime++)
        {
            // The boundary comes from the clock ticks, so every attempt gets a new one.
            String boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Every part opens with CRLF, "--", the boundary and CRLF; the closing marker adds
            // "--" after the boundary.
            byte[] beginBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            //build request
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            //add headers
            if(headerItems  != null)
            {
                foreach (var key in headerItems.Keys)
                {
                    // Referer is a restricted header that WebHeaderCollection.Add rejects, so it
                    // goes through the property.
                    if (key == "Referer")
                        httpWebRequest.Referer = headerItems[key];
                    else
                        httpWebRequest.Headers.Add(key, headerItems[key]);
                }
            }
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;

 			
            // An error while writing the body ends the chunk at once with no further retries; only
            // failures while reading the response are retried.
            try
			{
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    //add form contents
                    if(formContent != null)
                    {
                        foreach (String paramKey in formContent.Keys)
                        {
                            requestStream.Write(beginBoundary, 0, beginBoundary.Length);
                            
                            String formInput = String.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", paramKey,
                                    formContent[paramKey]);
                            
                            byte[] formBytes = Encoding.UTF8.GetBytes(formInput);
                            requestStream.Write(formBytes, 0, formBytes.Length);
                        }
                    }

                    //add file header
                    requestStream.Write(beginBoundary, 0, beginBoundary.Length);
                    String header = String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                              Name, FileName, ContentType);
                    byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                    requestStream.Write(headerBytes, 0, headerBytes.Length);
			
					//add file
					byte[] buffer = new byte[chunkSize];
					int bytesRead = 0; 
					// The chunk's byte offset; chunk 2 of a 524288-byte chunk size starts at
					// 1048576.
					int startPos = whichChunk*chunkSize;
					
					if(formFile.isFile())
					{
                        // The file is reopened for every attempt, so nothing is held open between
                        // retries.
                        using (FileStream fileStream = new FileStream(formFile.FilePath, FileMode.Open, FileAccess.Read))
                        {
                            fileStream.Seek(startPos, SeekOrigin.Begin);

                            // A single read of up to chunkSize bytes; the last chunk of a file is
                            // usually shorter.
                            if ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                requestStream.Write(buffer, 0, bytesRead);
                            }
                        }
					}
					else
					{
						// Stream sources must support seeking, since every chunk and every retry
						// seeks to its own offset.
						formFile.Stream.Seek(startPos, SeekOrigin.Begin);
						
						if ((bytesRead = formFile.Stream.Read(buffer, 0, buffer.Length)) != 0)
						{
							requestStream.Write(buffer, 0, bytesRead);
						}
						
					}
			
					//add terminal boundary
					requestStream.Write(endBoundary, 0, endBoundary.Length);
					
					//writing complete flush!
					requestStream.Flush();
					requestStream.Close();
                }
            }
            catch(Exception e)
            {
                formFile.Result = "Error: " + e;
                formFile.Success = false;
                return false;
            }

            // GetResponse throws for HTTP error statuses as well, so those also mark failure and
            // lead to another attempt.
            try
            {
                //response
                using (var httpWebResponse = httpWebRequest.GetResponse())
                using (var stream = httpWebResponse.GetResponseStream())
                using (var streamReader = new StreamReader(stream))
                {
                    formFile.Result = streamReader.ReadToEnd();
                }
                
                formFile.Success = true;
            }
            catch (Exception e)
            {
                formFile.Result = "Error: " + e;
                formFile.Success = false;
            }

            if(formFile.Success)
            {
                break;
            }
        }

        return formFile.Success;
    }
    
}
