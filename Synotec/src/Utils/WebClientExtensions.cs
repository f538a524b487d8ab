/*
 * Posts a stream as a multipart/form-data file upload using WebClient's asynchronous OpenWrite.
 * UploadFile sets the content type, attaches a one-shot completion handler and starts the request.
 * The handler writes the file part, any extra text fields and the closing boundary. It then
 * reports through the callback: null on success, the exception on failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace Synotec.Utils
{
    public static class WebClientExtensions
    {

        public static void UploadFile(this WebClient webclient, Uri uri, Stream fileStream, string fileName, string fileFieldName, IEnumerable<KeyValuePair<string, string>> data, object userToken, Action<Exception> callback)
        {
            // 32 hex digits from a new Guid, left-padded with 8 dashes to 40 characters.
            string boundary = Guid.NewGuid().ToString("N").PadLeft(40, '-');
            webclient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;    //Not required on android, but needed on windows.
            // Attached once per call and detached when it runs, so only this call's handler
            // runs on its completion.
            OpenWriteCompletedEventHandler handler = null;
            handler = delegate (object writeSender, OpenWriteCompletedEventArgs writeArgs)
            {
                webclient.OpenWriteCompleted -= handler;
                try
                {
                    // Reading Result rethrows if the open failed, so that error also reaches the
                    // catch and the callback.
                    using (StreamWriter writer = new StreamWriter(writeArgs.Result))
                    {
                        #region Setup the writer

                        //New version: https://stackoverflow.com/a/19223381
                        writer.WriteLine("--" + boundary);
                        writer.WriteLine("Content-Disposition: form-data; name=\"" + fileFieldName + "\"; filename=\"" + fileName + "\"");
                        writer.WriteLine("Content-Type: application/octet-stream");
                        writer.WriteLine();
                        // Flushes the part headers before raw bytes go straight to the underlying
                        // stream, keeping them in order.
                        writer.Flush();

                        //New version: https://stackoverflow.com/a/7843403
                        byte[] buffer = new byte[4096];
                        int bytesRead = 0;
                        // Copies in 4096-byte chunks; a zero-length read ends the loop.
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writeArgs.Result.Write(buffer, 0, bytesRead);
                            writeArgs.Result.Flush();
                        }
                        fileStream.Close();

                        // Ends the file bytes with a line break before the next boundary.
                        writer.WriteLine();
                        // With null data, only the file part is sent.
                        if (data != null)
                        {
                            foreach(KeyValuePair<string, string> item in data)
                            {
                                writer.WriteLine("--" + boundary);
                                writer.WriteLine("Content-Disposition: form-data; name=\"" + item.Key + "\"");
                                writer.WriteLine();
                                writer.WriteLine(item.Value);
                            }
                        }

                        //As per MSFT: https://learn.microsoft.com/en-us/previous-versions/serverforweb/ms536747(v%3Dms.10)
                        writer.WriteLine("--" + boundary + "--");

                        writer.Flush();
                        writer.Close();

                        #endregion  //Setup the writer
                    }
                }
                catch (Exception ex)
                {
                    if (callback != null)
                        callback(ex);
                    // On failure the callback gets the exception and is not called again with
                    // null.
                    return;
                }
                finally
                {
                    // Runs on success and failure alike, so the caller's stream is closed either
                    // way.
                    if (fileStream != null)
                        fileStream.Close();
                }
                writeArgs.Result.Close();
                WebHeaderCollection headers = webclient.ResponseHeaders;
                if (callback != null)
                    callback(null);
            };
            webclient.OpenWriteCompleted += handler;

            webclient.OpenWriteAsync(uri, WebRequestMethods.Http.Post, userToken);

        }

    }
}
