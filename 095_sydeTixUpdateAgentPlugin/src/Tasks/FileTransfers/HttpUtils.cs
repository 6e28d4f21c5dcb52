/*
 * Fetches one byte range of a file over HTTP without following redirects and reads it fully into a
 * buffer. It records the file's size, name and last-modified time from the response headers on the
 * shared FileManifest. A false result means the request threw or got an unhandled status. True
 * with null data means the response carried nothing usable, such as a changed file or a 404.
 */
using sydeTix.Logger;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using System;
using System.IO;
using System.Net;

namespace sydeTix.UpdateAgent.Plugin.Tasks.FileTransfers
{
    static class HttpUtils
    {
        internal static bool GetFileChunck(string url, FileManifest fileManifest, int startByte, int chunkSize, out byte[] data)
        {
            AppLog log = new AppLog("`UA: ", true);

            data = null;
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                if (req == null)
                {
                    throw new WebException("Bad request " + url);
                }

                req.Method = "GET";
                req.Timeout = 20 * 1000;//20 secs
                req.AllowAutoRedirect = false;
                req.Accept = "*/*";
                // The range end is inclusive: startByte 1000 with chunkSize 500 asks for bytes
                // 1000-1499.
                req.AddRange(startByte, startByte + chunkSize - 1);
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
				{
					switch (resp.StatusCode)
					{
						case HttpStatusCode.OK:
						case HttpStatusCode.PartialContent:
							if (resp.ContentType.StartsWith("multipart", StringComparison.InvariantCultureIgnoreCase))
							{
								Logic.Assert(false, "Multipart form not implemented");
								break;
							}
							// The first response records Last-Modified. A later chunk whose date
							// differs returns true with data still null, so the caller gets no
							// bytes from a file that changed mid-download.
							if (fileManifest.LastModified == DateTime.MinValue)
							{
								fileManifest.LastModified = resp.LastModified;
							}
							else if (fileManifest.LastModified != resp.LastModified)
							{
								return true;
							}

							string cr = resp.Headers["Content-Range"];
							if (!String.IsNullOrEmpty(cr))
							{
								// For "bytes 1000-1499/5000" the split gives "bytes 1000", "1499"
								// and "5000": start 1000, end 1499, Size 5000. chunkSize becomes
								// 500, which may be less than was asked near the end of the file.
								string[] range = cr.Split('-', '/');
								int start = int.Parse(range[0].Replace("bytes", "").Trim());
								int end = int.Parse(range[1].Trim());
								fileManifest.Size = int.Parse(range[2].Trim());
								chunkSize = end - start + 1;
							}
							else
							{
								// Without Content-Range the whole body is taken both as the chunk
								// and as the file size.
								chunkSize = fileManifest.Size = (int)resp.ContentLength;
							}

							string cd = resp.Headers["Content-Disposition"];
							if (String.IsNullOrEmpty(cd))
							{
								fileManifest.FileName = Path.GetFileName(resp.ResponseUri.ToString());
							}
							else
							{
								int idx = cd.IndexOf("filename=");
								if (idx >= 0)
								{
									// For attachment; filename="a.zip"; size=9 this yields a.zip.
									fileManifest.FileName = cd.Substring(idx + "filename=".Length).Split(';')[0].Trim().Trim('"');
								}
							}

							data = new byte[chunkSize];
							int dataIdx = 0;
							// Read can return fewer bytes than asked, so it loops until the buffer
							// is full. An early end throws, and the catch below turns that into
							// false.
							while (dataIdx < chunkSize)
							{
								int read = resp.GetResponseStream().Read(data, dataIdx, chunkSize - dataIdx);
								if (read <= 0)
								{
									throw new EndOfStreamException("Response ended before the chunk was complete");
								}
								dataIdx += read;
							}
							break;
						case HttpStatusCode.NoContent:
						case HttpStatusCode.MovedPermanently:
						case HttpStatusCode.Forbidden:
						case HttpStatusCode.NotFound:
						case HttpStatusCode.Gone:
							break;
						default:
							return false;
					}
				}
            }
            catch (Exception ex)
            {
                log.Error("Failed to download a chunck starting from {0} from url {1}, Exception {2}, {3}", startByte, url, ex.Message, ex.StackTrace);
                return false;
            }
            return true;
        }
    }
}
