/*
 * Talks to a photobook order service over HTTP: it checks that the service can be reached,
 * authenticates and uploads files as multipart form posts. Auth posts a JSON body and returns the
 * result code and key. The upload methods build text fields and file parts, run UploadFiles on a
 * thread pool task and parse its JSON reply through GetUploadResponse. The sequential variants
 * split the work into a zip in 10 MB slices or one post per file, and stop at the first slice or
 * file that fails. Progress callbacks receive total and current and return true to cancel, which
 * UploadFiles turns into an OperationCanceledException.
 */
using RenvaRen.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using RenvaRen.Util.Extension;

namespace RenvaRen.Data.Api
{
    class VelberelApi
    {
        /// <summary>
        /// The auth endpoint is also the target of the reachability probe in IsApiAvailable.
        /// </summary>
        private const string AUTH_URI = "https://photobook-service.example/app/customer/api/select/auth";
        private const string DIGI_UPLOADER_URI = "https://photobook-service.example/app/customer/api/select/digi_uploader";
        private const string DIGI_UPLOADER_SEQUENTIAL_URI = "https://photobook-service.example/app/customer/api/select/digi_uploader/sequential";
        private const string INDEX_UPLOADER_URI = "https://photobook-service.example/app/customer/api/select/index_uploader";
        private const string INDEX_UPLOADER_SEQUENTIAL_URI = "https://photobook-service.example/app/customer/api/select/index_uploader/sequential";
        public const string FINALIZE_URI = "https://photobook-service.example/app/customer/api/select/finalize";

        /// <summary>
        /// This is the slice size for DigiUploadSequential, so each post carries at most this many
        /// bytes of the zip.
        /// </summary>
        private const int DIGI_UPLOAD_BLOCK_SIZE = 10 * 1024 * 1024; // 10 MB

        /// <summary>
        /// Returns true when a GET to the auth endpoint gets a response within 10 seconds.
        /// Redirects are not followed, and any exception while getting a response gives false.
        /// </summary>
        public static async Task<bool> IsApiAvailable()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(AUTH_URI);
                request.Timeout = 10000;
                request.AllowAutoRedirect = false;
                request.Method = "GET";
                using (await request.GetResponseAsync())
                {
                    if (App.OutputDebugLog)
                    {
                        DebugLog.WriteToFile("IsApiAvailable = true");
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("IsApiAvailable = false");
                    DebugLog.WriteToFile(e.GetType().Name + "\r\n--------------------------\r\n" + e.Message + "\r\n--------------------------\r\n" + e.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// 認証APIを実行.
        /// </summary>
        public static async Task<AuthResponse> Auth(string userId, string hashedPass)
        {
            // JSONを作成.
            var authRequest = new AuthRequest()
            {
                user_id = userId,
                password = hashedPass
            };
            // The same serializer writes the request body and later reads the reply.
            var jsonSerializer = new JavaScriptSerializer();
            jsonSerializer.MaxJsonLength = int.MaxValue;
            string jsonString = jsonSerializer.Serialize(authRequest);

            try
            {
                // WebRequest.Timeoutの初期値100秒だと長すぎるので変更する.
                using (WebClientWithTimeout client = new WebClientWithTimeout())
                {
                    client.Timeout = 20000; // 20秒

                    // content-typeをJSONに.
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                    // POSTする.
                    string response = await client.UploadStringTaskAsync(AUTH_URI, jsonString);

                    // 戻りのJSONをディクショナリにする.
                    var jsonResponse = jsonSerializer.Deserialize<Dictionary<string, string>>(response);
                    // If the reply lacks "@value" or "auth_key", the dictionary indexer throws.
                    // The catch then returns an empty AuthResponse, whose AuthSuccess is false.
                    return new AuthResponse()
                    {
                        value = jsonResponse["@value"],
                        auth_key = jsonResponse["auth_key"],
                    };
                }
            }
            catch (Exception)
            {
                // Network errors, timeouts and replies that cannot be parsed all end here, with
                // value and auth_key left null.
                return new AuthResponse();
            }
        }

        /// <summary>
        /// デジタルアップ用Zipファイルのアップロードを実行.
        /// </summary>
        public static async Task<UploadResponse> DigiUpload(string auth_key, string book_name, string zipFilePath,
            Func<long, long, bool> updateProgress)
        {
            // The blocking upload runs on a thread pool thread, so the caller's thread is not held
            // for the whole post.
            return await Task.Run(() =>
            {
                List<UploadTextContent> texts = new List<UploadTextContent>();
                texts.Add(new UploadTextContent("auth_key", auth_key));
                texts.Add(new UploadTextContent("book_name", book_name));

                List<UploadFileContent> files = new List<UploadFileContent>();
                files.Add(new UploadFileContent("file", "upload.zip", zipFilePath));

                try
                {
                    // The whole zip goes in one post, as part "file" named upload.zip.
                    return GetUploadResponse(UploadFiles(DIGI_UPLOADER_URI, texts, files, updateProgress));
                }
                catch (Exception e)
                {
                    if (App.OutputDebugLog)
                    {
                        // The reachability probe is started without being awaited, so its log
                        // lines can appear after this message.
                        _ = IsApiAvailable();
                        DebugLog.WriteNetworkInfoToFile();
                        string customMessage = e.GetType().Name + "\r\n--------------------------\r\n" + e.Message + "\r\n--------------------------\r\n" + e.StackTrace;
                        // When the inner cause is a socket error, its error codes and source are
                        // added to the logged text.
                        if (e.InnerException != null && e.InnerException is System.Net.Sockets.SocketException)
                        {
                            System.Net.Sockets.SocketException se = e.InnerException as System.Net.Sockets.SocketException;
                            customMessage = customMessage + "\r\nInner Exception\r\n" + se.GetType().Name + "\r\n--------------------------\r\nErrorCode: " + se.ErrorCode + "\r\nNativeErrorCode: " + se.NativeErrorCode + "\r\nSocketErrorCode: " + se.SocketErrorCode + "\r\nSource: " + se.Source + "\r\n\r\n--------------------------\r\n" + se.Message + "\r\n--------------------------\r\n" + se.StackTrace;
                        }

                        DebugLog.WriteToFile(customMessage);
                    }
                    // The exception is returned in the response rather than rethrown, and this
                    // includes a user cancel. Because value stays null, UploadSuccess is false.
                    return new UploadResponse()
                    {
                        Exception = e
                    };
                }
            });
        }

        /// <summary>
        /// Uploads the zip in DIGI_UPLOAD_BLOCK_SIZE slices, one post per slice, each with a
        /// file_order field. For example, a 25 MB file goes as three posts of 10, 10 and 5 MB with
        /// file_order 1, 2 and 3.
        /// </summary>
        public static async Task<UploadResponse> DigiUploadSequential(string auth_key, string book_name, string zipFilePath, Func<long, long, bool> updateProgress)
        {
            return await Task.Run(() =>
            {
                List<UploadTextContent> texts = new List<UploadTextContent>();
                texts.Add(new UploadTextContent("auth_key", auth_key));
                texts.Add(new UploadTextContent("book_name", book_name));
                // count is the one-based slice number that is sent as file_order.
                int count = 1;
                UploadResponse r = new UploadResponse();

                // This one text object stays in texts and only its Text is updated on each pass,
                // so every post sends the current slice number.
                var cFileOrder = new UploadTextContent("file_order", count.ToString());
                texts.Add(cFileOrder);
                // offset moves forward by a slice's size only after that slice's post returns
                // without an exception.
                long offset = 0;
                // The size is read once. A zero-length file still runs the loop body once and
                // posts an empty slice, because the loop test comes at the bottom.
                var totalCount = new FileInfo(zipFilePath).Length;
                do
                {
                    try
                    {
                        cFileOrder.Text = count.ToString();
                        // The last slice takes whatever remains. At offset 20 MB of a 25 MB file,
                        // this is 5 MB.
                        var blockSize = Math.Min(DIGI_UPLOAD_BLOCK_SIZE, totalCount - offset);

                        List<UploadFileContent> files = new List<UploadFileContent>();
                        var cFile = new UploadFileContent("file", "upload.zip", zipFilePath, offset, blockSize);
                        files.Add(cFile);

                        // Reports the slice start as overall progress before posting, and ignores
                        // the callback's cancel result at this point.
                        updateProgress?.Invoke(totalCount, offset); // 送信直後に進捗をリセット

                        // Progress inside the post is moved onto the whole-file scale. The total
                        // becomes the file length and current becomes offset plus the bytes sent
                        // so far, multipart header bytes included. The callback's result is passed
                        // through, so returning true cancels this post.
                        r = GetUploadResponse(UploadFiles(DIGI_UPLOADER_SEQUENTIAL_URI, texts, files, (total, current) => updateProgress?.Invoke(totalCount, offset + current) ?? false));
                        // There is a one-second pause after every slice, including the last.
                        System.Threading.Thread.Sleep(1000);
                        count++;
                        // A slice the server does not accept stops the loop, so r holds that
                        // slice's result.
                        offset += blockSize;
                    }
                    catch (Exception e)
                    {
                        if (App.OutputDebugLog)
                        {
                            _ = IsApiAvailable();
                            DebugLog.WriteNetworkInfoToFile();
                            string customMessage = e.GetType().Name + "\r\n--------------------------\r\n" + e.Message + "\r\n--------------------------\r\n" + e.StackTrace;
                            if (e.InnerException != null && e.InnerException is System.Net.Sockets.SocketException)
                            {
                                System.Net.Sockets.SocketException se = e.InnerException as System.Net.Sockets.SocketException;
                                customMessage = customMessage + "\r\nInner Exception\r\n" + se.GetType().Name + "\r\n--------------------------\r\nErrorCode: " + se.ErrorCode + "\r\nNativeErrorCode: " + se.NativeErrorCode + "\r\nSocketErrorCode: " + se.SocketErrorCode + "\r\nSource: " + se.Source + "\r\n\r\n--------------------------\r\n" + se.Message + "\r\n--------------------------\r\n" + se.StackTrace;
                            }

                            DebugLog.WriteToFile(customMessage);

                            MessageBox.Show(customMessage);
                        }

                        r = new UploadResponse();
                        r.Exception = e;
                        // After an exception the loop ends at once with the exception in the
                        // result, and the remaining slices are not sent.
                        break;
                    }
                } while (offset < totalCount && r.UploadSuccess);

                return r;
            });
        }

        /// <summary>
        /// 編集用JPG圧縮ファイルのアップロードを実行.
        /// </summary>
        internal static async Task<UploadResponse> IndexUpload(string auth_key, string book_name, List<string> fileNames,
            Func<long, long, bool> updateProgress)
        {
            // Every file goes in one post, as parts file1, file2 and so on. Each part carries the
            // file's own name, and a file_num field gives the count.
            return await Task.Run(() =>
            {
                List<UploadTextContent> texts = new List<UploadTextContent>();
                texts.Add(new UploadTextContent("auth_key", auth_key));
                texts.Add(new UploadTextContent("book_name", book_name));
                texts.Add(new UploadTextContent("file_num", fileNames.Count.ToString()));

                List<UploadFileContent> files = new List<UploadFileContent>();
                for (int i = 0; i < fileNames.Count; i++)
                {
                    var name = "file" + (i + 1);
                    // For example, three paths give the parts file1, file2 and file3.
                    files.Add(new UploadFileContent(name, Path.GetFileName(fileNames[i]), fileNames[i]));
                }

                try
                {
                    return GetUploadResponse(UploadFiles(INDEX_UPLOADER_URI, texts, files, updateProgress));
                }
                catch (Exception e)
                {
                    if (App.OutputDebugLog)
                    {
                        _ = IsApiAvailable();
                        DebugLog.WriteNetworkInfoToFile();
                        string customMessage = e.GetType().Name + "\r\n--------------------------\r\n" + e.Message + "\r\n--------------------------\r\n" + e.StackTrace;
                        if (e.InnerException != null && e.InnerException is System.Net.Sockets.SocketException)
                        {
                            System.Net.Sockets.SocketException se = e.InnerException as System.Net.Sockets.SocketException;
                            customMessage = customMessage + "\r\nInner Exception\r\n" + se.GetType().Name + "\r\n--------------------------\r\nErrorCode: " + se.ErrorCode + "\r\nNativeErrorCode: " + se.NativeErrorCode + "\r\nSocketErrorCode: " + se.SocketErrorCode + "\r\nSource: " + se.Source + "\r\n\r\n--------------------------\r\n" + se.Message + "\r\n--------------------------\r\n" + se.StackTrace;
                        }

                        DebugLog.WriteToFile(customMessage);

                        MessageBox.Show(customMessage);
                    }

                    return new UploadResponse()
                    {
                        Exception = e
                    };
                }
            });
        }
        /// <summary>
        /// Posts each file separately and stops at the first file that the server rejects or that
        /// throws, recording its path in FailedFilePath. With an empty list nothing is posted and
        /// the initial response is returned; its value is null, so UploadSuccess is false.
        /// </summary>
        internal static async Task<UploadResponse> IndexUploadSequential(string auth_key, string book_name, List<string> fileNames,
            Func<long, long, bool> updateProgress)
        {
            return await Task.Run(() =>
            {
                List<UploadTextContent> texts = new List<UploadTextContent>();
                texts.Add(new UploadTextContent("auth_key", auth_key));
                texts.Add(new UploadTextContent("book_name", book_name));
                UploadResponse r = new UploadResponse();
                var fileCount = fileNames.Count;
                for (var i = 0; i < fileCount; i++)
                {
                    // Before each file, progress is reported in whole files, as i of Count, which
                    // is a different scale from the one used inside the post.
                    updateProgress?.Invoke((long)fileNames.Count, i);
                    var f = fileNames[i];
                    List<UploadFileContent> files = new List<UploadFileContent>();
                    files.Add(new UploadFileContent("file", Path.GetFileName(f), f));
                    try
                    {
                        // Inside a post, progress is scaled to ten steps per file. With 4 files
                        // the total is 40, and halfway through the third file (i = 2) current is
                        // 20 + 5 = 25. The lambda reads i while UploadFiles runs within this
                        // iteration, so it sees the current index.
                        r = GetUploadResponse(UploadFiles(INDEX_UPLOADER_SEQUENTIAL_URI, texts, files, (total, current) => updateProgress?.Invoke(fileNames.Count * 10, (long)(i * 10 + (double)current / total * 10)) ?? false));
                        if (!r.UploadSuccess)
                        {
                            // The failing path is kept so that GetIndexUploadResponseMessage can
                            // name the file for code 9.
                            r.FailedFilePath = f;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        if (App.OutputDebugLog)
                        {
                            _ = IsApiAvailable();
                            DebugLog.WriteNetworkInfoToFile();
                            string customMessage = e.GetType().Name + "\r\n--------------------------\r\n" + e.Message + "\r\n--------------------------\r\n" + e.StackTrace;
                            if (e.InnerException != null && e.InnerException is System.Net.Sockets.SocketException)
                            {
                                System.Net.Sockets.SocketException se = e.InnerException as System.Net.Sockets.SocketException;
                                customMessage = customMessage + "\r\nInner Exception\r\n" + se.GetType().Name + "\r\n--------------------------\r\nErrorCode: " + se.ErrorCode + "\r\nNativeErrorCode: " + se.NativeErrorCode + "\r\nSocketErrorCode: " + se.SocketErrorCode + "\r\nSource: " + se.Source + "\r\n\r\n--------------------------\r\n" + se.Message + "\r\n--------------------------\r\n" + se.StackTrace;
                            }

                            DebugLog.WriteToFile(customMessage);

                            MessageBox.Show(customMessage);
                        }

                        r = new UploadResponse();
                        r.Exception = e;
                        // value stays null here, and GetIndexUploadResponseMessage maps a null
                        // code to the generic error.
                        r.FailedFilePath = f;
                        break;
                    }
                }
                return r;
            });
        }

        private static UploadResponse GetUploadResponse(string response)
        {
            // 戻りのJSONをディクショナリにする.
            var jsonSerializer = new JavaScriptSerializer();
            jsonSerializer.MaxJsonLength = int.MaxValue; // 編集用アップロードはエラーが出たときに長いFileNotFoundExceptionが返ることがある。
            var jsonResponse = jsonSerializer.Deserialize<Dictionary<string, string>>(response);

            return new UploadResponse()
            {
                value = jsonResponse["@value"]
            };
        }

        /// <summary>
        /// マルチパートデータを作成してPOST送信する.
        /// </summary>
        private static string UploadFiles(string url, List<UploadTextContent> texts, List<UploadFileContent> files,
            Func<long, long, bool> updateProgress)
        {
            // Writes the body by hand with buffering off, so the exact ContentLength is computed
            // first from the same pieces that are written. A text part is boundary, CRLF and a
            // header that holds the value and a trailing CRLF. A file part is boundary, CRLF,
            // header, file bytes and CRLF. The body ends with the closing boundary.
            if (App.OutputDebugLog)
            {
                DebugLog.WriteToFile("Upload Start");
            }
            // The boundary has the tick count appended, so its text changes from one request to
            // the next.
            string boundary = "------FormDataBoundary" + Environment.TickCount;
            Encoding encoding = Encoding.UTF8;

            var request = System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Timeout = 7200000; //2時間

            byte[] boundaryPre = encoding.GetBytes("--" + boundary);
            byte[] boundaryPost = encoding.GetBytes("--" + boundary + "--");

            byte[] NEW_LINE = encoding.GetBytes("\r\n");

            List<byte[]> textHeaders = new List<byte[]>();
            List<byte[]> fileHeaders = new List<byte[]>();

            long contentLength = 0;

            for (int i = 0; i < texts.Count; i++)
            {
                // The value and its trailing CRLF are inside this header byte array, so the length
                // counted here already includes them.
                var textHeader = "Content-Disposition: form-data; name=\"" + texts[i].Name + "\"\r\n\r\n" + texts[i].Text + "\r\n";
                textHeaders.Add(encoding.GetBytes(textHeader));
                contentLength += textHeaders[i].Length;
            }
            for (int i = 0; i < files.Count; i++)
            {
                var fileHeader = "Content-Disposition: form-data; name=\"" + files[i].Name + "\"; filename=\"" + files[i].FileName + "\"\r\n" +
                                    "Content-Type: application/octet-stream" + "\r\n" + "Content-Transfer-Encoding: binary" + "\r\n\r\n";
                fileHeaders.Add(encoding.GetBytes(fileHeader));
                // files[i].Length is the slice length, so a partial upload counts only the bytes
                // it sends, not the whole file.
                contentLength += fileHeaders[i].Length + files[i].Length;
            }
            // Take one text field and one file as an example. The length is the text header bytes,
            // plus the file header bytes and file length, plus boundaryPre + 4 for the file, plus
            // boundaryPre + 2 for the text, plus boundaryPost. Here 4 and 2 are the CRLF byte
            // counts.
            request.ContentLength = contentLength + (boundaryPre.Length + NEW_LINE.Length + NEW_LINE.Length) * files.Count
                + (boundaryPre.Length + NEW_LINE.Length) * texts.Count + boundaryPost.Length;

            if (App.OutputDebugLog)
            {
                DebugLog.WriteToFile("ContentLength = " + request.ContentLength);
            }

            // With write buffering off, the body is streamed rather than held in memory, which is
            // why the exact ContentLength must be set beforehand.
            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).AllowWriteStreamBuffering = false;
                (request as HttpWebRequest).UserAgent = "eraview_windows";
            }

            // Counts the bytes written so far, on the same scale as ContentLength, for the
            // progress callback.
            long progressCounterSent = 0;

            using (var stream = request.GetRequestStream())
            {
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Write Start");
                }
                //テキスト情報を送信する
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Text content start");
                }
                for (int i = 0; i < texts.Count; i++)
                {
                    if (App.OutputDebugLog)
                    {
                        DebugLog.WriteToFile("Text content write index = " + i);
                    }
                    //ヘッダ書き込み
                    stream.Write(boundaryPre, 0, boundaryPre.Length);
                    stream.Write(NEW_LINE, 0, NEW_LINE.Length);
                    stream.Write(textHeaders[i], 0, textHeaders[i].Length);
                    if (App.OutputDebugLog)
                    {
                        DebugLog.WriteToFile("Text content sent index = " + i);
                    }
                    // A true result from the callback closes the stream and aborts the upload with
                    // OperationCanceledException.
                    progressCounterSent += boundaryPre.Length + NEW_LINE.Length + textHeaders[i].Length;
                    if (updateProgress?.Invoke(request.ContentLength, progressCounterSent) ?? false)
                    {
                        try
                        {
                            stream.Close();
                        }
                        catch (Exception) { }

                        throw new OperationCanceledException();
                    }
                }
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Text content finish. count = " + progressCounterSent);
                }

                //ファイルを送信する
                for (int i = 0; i < files.Count; i++)
                {
                    // Each file is open only while its own part is written.
                    using (var fs = new FileStream(files[i].FilePath, FileMode.Open, FileAccess.Read))
                    {
                        if (App.OutputDebugLog)
                        {
                            DebugLog.WriteToFile("File content start. file = " + files[i].FilePath);
                        }
                        //ヘッダ書き込み
                        stream.Write(boundaryPre, 0, boundaryPre.Length);
                        stream.Write(NEW_LINE, 0, NEW_LINE.Length);
                        stream.Write(fileHeaders[i], 0, fileHeaders[i].Length);
                        if (App.OutputDebugLog)
                        {
                            DebugLog.WriteToFile("Header wrote");
                        }
                        // Seeks to the start of the slice. The loop below reads at most Length
                        // bytes from there, or stops early at end of file.
                        fs.Seek(files[i].Offset, SeekOrigin.Begin);
                        byte[] buffer = new byte[1048576]; // 1MB
                        int readSize = 0;
                        long written = 0;
                        bool canceled = false;
                        do
                        {
                            // For example, a 2.5 MB slice reads 1 MB, 1 MB and then 0.5 MB. The
                            // next request is 0 bytes, so Read returns 0 and the loop exits.
                            var readRequest = (int)Math.Min(buffer.Length, files[i].Length - written);
                            readSize = fs.Read(buffer, 0, readRequest);
                            if (readSize == 0)
                                break;
                            if (App.OutputDebugLog)
                            {
                                DebugLog.WriteToFile("Read buffer. size = " + readSize);
                            }
                            stream.Write(buffer, 0, readSize);
                            if (App.OutputDebugLog)
                            {
                                DebugLog.WriteToFile("File content sent. count = " + progressCounterSent);
                            }
                            progressCounterSent += readSize;
                            written += readSize;
                            // The callback runs after every buffer, and a true result ends the
                            // loop with canceled set.
                            canceled = updateProgress?.Invoke(request.ContentLength, progressCounterSent) ?? false;

                        } while (!canceled);

                        if (canceled)// 中断要求
                        {
                            try
                            {
                                stream.Close();
                            }
                            catch (Exception) { }

                            throw new OperationCanceledException();
                        }
                        //最後に改行
                        stream.Write(NEW_LINE, 0, NEW_LINE.Length);
                    }
                    if (App.OutputDebugLog)
                    {
                        DebugLog.WriteToFile("File content finish. count = " + progressCounterSent);
                    }
                }
                //終端
                stream.Write(boundaryPost, 0, boundaryPost.Length);
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Upload Finish. count = " + progressCounterSent);
                }

                // One last report at full progress gives the caller a final chance to cancel
                // before waiting for the reply.
                if (updateProgress?.Invoke(request.ContentLength, request.ContentLength) ?? false) // 最終確認
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception) { }

                    throw new OperationCanceledException();
                }
            }
            // GetResponse blocks until the server answers. The raw text is returned for
            // GetUploadResponse to parse.
            using (var resStream = request.GetResponse().GetResponseStream())
            {
                var resString = new StreamReader(resStream, Encoding.UTF8).ReadToEnd();
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("GetResponse \"" + resString + "\"");
                }
                return resString;
            }
        }

        /// <summary>
        /// Returns a dialog title and a message for a digital upload result code. "0" gets the
        /// upload-complete title and every other code gets the common error title. Any code other
        /// than 0, 1, 2 or 9, null included, falls to the generic upload error.
        /// </summary>
        internal static Tuple<string, string> GetDigiUploadResponseMessage(string uploadResultCode)
        {
            bool success = false;
            string message;
            switch (uploadResultCode)
            {
                case "0":
                    //成功
                    success = true;
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_COMPLETE");
                    break;
                case "1":
                    //認証失敗
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_DIGITAL_ERROR_AUTH_KEY_UNKNOWN");
                    break;
                case "2":
                    //デジタル入稿ページが閉じられている
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_DIGITAL_ERROR_DIGITAL_NOT_AVAILABLE");
                    break;
                case "9":
                    //サーバー上での予期せぬエラー
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_DIGITAL_ERROR_UNKNOWN");
                    break;
                default:
                    //ほか
                    message = AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_WHILE_UPLOADING");
                    break;
            }

            return new Tuple<string, string>(success ? AppWords.GetString("IDS_UPLOAD_COMPLETE_DIALOG_TITLE") : AppWords.GetString("IDS_COMMON_ERROR"), message);
        }

        /// <summary>
        /// Does the same mapping for index uploads.
        /// </summary>
        internal static Tuple<string, string> GetIndexUploadResponseMessage(string uploadResultCode, string filePath)
        {
            bool success = false;
            string message;
            switch (uploadResultCode)
            {
                case "0":
                    //成功
                    success = true;
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_COMPLETE");
                    break;
                case "1":
                    //認証失敗
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_INDEX_ERROR_AUTH_KEY_UNKNOWN");
                    break;
                case "2":
                    //送られて来た画像の枚数が不一致
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_INDEX_ERROR_FILE_NUM_NOT_MATCH");
                    break;
                case "9":
                    //サーバー上での予期せぬエラー
                    message = AppWords.GetString("IDS_MESSAGE_UPLOAD_INDEX_ERROR_UNKNOWN");
                    // For code 9, the failed file's name is added in parentheses when a non-blank
                    // path is given.
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        message += " (" + Path.GetFileName(filePath) + ")";
                    }
                    break;
                default:
                    //ほか
                    message = AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_WHILE_UPLOADING");
                    break;
            }

            return new Tuple<string, string>(success ? AppWords.GetString("IDS_UPLOAD_COMPLETE_DIALOG_TITLE") : AppWords.GetString("IDS_COMMON_ERROR"), message);
        }
    }

    /// <summary>
    /// Describes one file part: the form field name, the file name sent in the header, the local
    /// path and the byte range to send.
    /// </summary>
    class UploadFileContent
    {
        public string Name { get; }
        public string FileName { get; }
        public string FilePath { get; }
        public long Offset { get; }
        public long Length { get; }
        public UploadFileContent(string name, string fileName, string filePath)
        {
            Name = name;
            FileName = fileName;
            FilePath = filePath;
            Offset = 0;
            // The whole-file constructor reads the size from disk once, when the object is built.
            Length = new FileInfo(filePath).Length;
        }
        /// <summary>
        /// This constructor takes the offset and length as given and does not check them against
        /// the file.
        /// </summary>
        public UploadFileContent(string name, string fileName, string filePath, long offset, long length)
        {
            Name = name;
            FileName = fileName;
            FilePath = filePath;
            Offset = offset;
            Length = length;
        }
    }

    /// <summary>
    /// Text can be changed, which lets DigiUploadSequential update file_order between posts.
    /// </summary>
    class UploadTextContent
    {
        public string Name { get; set; }
        public string Text { get; set; }

        public UploadTextContent(string name, string text)
        {
            Name = name;
            Text = text;
        }
    }

    class AuthRequest
    {
        /// <summary>
        /// The property names become the JSON keys in Auth's request body.
        /// </summary>
        public string user_id { get; set; }
        public string password { get; set; }
    }

    public class AuthResponse
    {
        public string value { get; set; }
        public string auth_key { get; set; }

        public bool AuthSuccess
        {
            get
            {
                // Success needs code "0" and a non-blank key. The empty response from a failed
                // call has both null, so it counts as failure.
                return value == "0" && !string.IsNullOrWhiteSpace(auth_key);
            }
        }
    }

    /// <summary>
    /// Carries either the server's result code or the caught exception. For sequential index
    /// uploads it also carries the path of the file that failed.
    /// </summary>
    class UploadResponse
    {
        public string value { get; set; }

        public bool UploadSuccess
        {
            get
            {
                // Any code other than "0" counts as failure, including null when an exception
                // occurred.
                return value == "0";
            }
        }

        public Exception Exception { get; set; }

        public string FailedFilePath { get; set; }
    }
}
