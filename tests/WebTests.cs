/*
 * Tests for the download, cache and chunked upload code, run against a local HttpListener.
 * Listener binds to a free loopback port and serves requests on a background task. For each
 * request it reads the body, records the path and passes both to the answer callback. A null
 * answer becomes a 500 with an empty body; anything else becomes a 200 carrying those bytes. Each
 * test gets its own DownloadManagerScope, disposed after the test, and Engine.RunUntil pumps
 * frames until the asynchronous work completes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Brateza.Web;
using Microsoft.AspNetCore.Http;
using UnityEngine;
using Xunit;

namespace Tests
{
    using Assert = Xunit.Assert;

    public class WebTests : IDisposable
    {
        internal sealed class Listener : IDisposable
        {
            public readonly string Url;
            /// <summary>
            /// Concurrent because paths are added on the listener task while the test thread reads
            /// them.
            /// </summary>
            public readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();
            readonly HttpListener http = new HttpListener();

            public Listener(Func<HttpListenerRequest, byte[], byte[]> answer)
            {
                Url = string.Format("http://127.0.0.1:{0}/", ServerFixture.FreePort());
                http.Prefixes.Add(Url);
                http.Start();
                Task.Run(() =>
                {
                    while (http.IsListening)
                    {
                        HttpListenerContext ctx;
                        // Closing the listener makes GetContext throw, which ends this loop.
                        try { ctx = http.GetContext(); } catch (Exception) { return; }
                        MemoryStream body = new MemoryStream();
                        ctx.Request.InputStream.CopyTo(body);
                        Paths.Enqueue(ctx.Request.Url.AbsolutePath);
                        byte[] reply = answer(ctx.Request, body.ToArray());
                        ctx.Response.StatusCode = reply == null ? 500 : 200;
                        ctx.Response.OutputStream.Write(reply ?? new byte[0], 0, reply == null ? 0 : reply.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                http.Close();
            }
        }

        /// <summary>
        /// xUnit makes a new WebTests instance per test, so each test has its own scope.
        /// </summary>
        readonly DownloadManagerScope downloads = new DownloadManagerScope();

        public void Dispose()
        {
            downloads.Dispose();
        }

        [Fact]
        public void DownloadManagerFetchesAllAndRetriesAFailure()
        {
            // Because of the short-circuit, failed only counts requests for /c. Counts 0, 1, 2, 3
            // give fail, succeed, fail, succeed, so each pass's first /c request gets a 500 and
            // its retry succeeds. Replies read "got" plus the path, e.g. "got/c".
            int failed = 0;
            using (Listener server = new Listener((request, body) =>
                request.Url.AbsolutePath == "/c" && failed++ % 2 == 0 ? null : Encoding.UTF8.GetBytes("got" + request.Url.AbsolutePath)))
            {
                string[] names = { "a", "b", "c", "d", "e", "f" };
                string[] got = new string[names.Length];
                DownloadManager manager = Singleton<DownloadManager>.Instance;
                manager.StartCoroutine(manager.StartTasks(names.Select(n => server.Url + n).ToArray(),
                    (DownloadManager.DownloadComplete)((w, i) => got[i] = w == null ? "null" : w.text)));
                // The callback stores "null" for a null WWW, so every slot is filled once all six
                // callbacks have run.
                Assert.True(Engine.RunUntil(() => got.All(g => g != null)));
                Assert.Equal(names.Select(n => "got/" + n), got);
                // One failed request and one retry.
                Assert.Equal(2, server.Paths.Count(p => p == "/c"));

                // The polling variant runs with a ContinuationManager object in the scene; the
                // object is destroyed at the end.
                GameObject updater = new GameObject("ContinuationManager", typeof(Brateza.ContinuationManager));
                string[] polled = new string[names.Length];
                DownloadManager.StartTasks_EDITOR_NOTRUN(names.Select(n => new WWW(server.Url + n)).ToList(), (w, i) => polled[i] = w.text);
                Assert.True(Engine.RunUntil(() => polled.All(g => g != null)));
                Assert.Equal(got, polled);
                // The counter is now at 2, so this pass again takes one failure and one retry,
                // making four /c requests in total.
                Assert.Equal(4, server.Paths.Count(p => p == "/c"));
                UnityEngine.Object.DestroyImmediate(updater);
            }
        }

        [Fact]
        public void DownloadManagerGivesNullForEmptyOrSpacedUrls()
        {
            using (Listener server = new Listener((request, body) => Encoding.UTF8.GetBytes("ok")))
            {
                byte[][] got = new byte[3][];
                int calls = 0;
                DownloadManager manager = Singleton<DownloadManager>.Instance;
                // An empty URL and one containing a space give null bytes and never reach the
                // server, so only /a is requested.
                manager.StartCoroutine(manager.StartTasks(new[] { "", server.Url + "a b", server.Url + "a" }, (b, i) =>
                {
                    got[i] = b;
                    calls++;
                }));
                // Completion is counted by calls, because null entries cannot mark a finished
                // slot.
                Assert.True(Engine.RunUntil(() => calls == 3));
                Assert.Null(got[0]);
                Assert.Null(got[1]);
                Assert.Equal("ok", Encoding.UTF8.GetString(got[2]));
                Assert.Equal(new[] { "/a" }, server.Paths);
            }
        }

        [Fact]
        public void CacheManagerRegistersAndCollectsFiles()
        {
            // A fresh persistent data folder, so the cache starts empty and can be deleted
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "tb-cache-" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
            try
            {
                string plan = "http://shop.test/cache/plan.bin";
                string chair = "http://shop.test/cache/items/chair.bin";
                Assert.True(CacheManager.RegisterCache(plan + "?v=1", new byte[] { 1, 2 }));
                Assert.True(CacheManager.RegisterCache(chair, new byte[] { 9 }));
                Assert.True(CacheManager.Exist(plan + "?v=1"));
                Assert.False(CacheManager.Exist(plan + "?v=2"));
                // Only the query differs from the v=1 entry. Registering returns false yet
                // replaces the stored bytes, and v=2 then exists.
                Assert.False(CacheManager.RegisterCache(plan + "?v=2", new byte[] { 3 }));
                Assert.True(CacheManager.Exist(plan + "?v=2"));

                Func<string, string> cachedFile = url => CacheManager.GetCache(url, true).url.Substring("file://".Length);
                string planFile = cachedFile(plan), chairFile = cachedFile(chair);
                Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(planFile));
                // With false the file is loaded asynchronously, so the test waits for isDone.
                WWW cached = CacheManager.GetCache(plan + "?v=2", false);
                Assert.True(Engine.RunUntil(() => cached.isDone));
                Assert.Equal(new byte[] { 3 }, cached.bytes);
                CacheManager.RegisterCache(plan + "?v=9", new byte[] { 4 });
                CacheManager.RegisterCache(plan + "?v=10", new byte[] { 5 });
                // Registering v=9 and then v=10 leaves the same file holding the v=10 bytes, and
                // v=11 is then not present.
                Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(planFile));
                Assert.False(CacheManager.Exist(plan + "?v=11"));

                using (Listener server = new Listener((request, body) => new byte[] { 7 }))
                {
                    WWW sofa = new WWW(server.Url + "cache/sofa.bin?v=1");
                    Assert.True(Engine.RunUntil(() => sofa.isDone));
                    // UpdateCache stores the bytes of an already finished WWW under its URL.
                    new CacheManager().UpdateCache(sofa);
                    Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(cachedFile(sofa.url)));
                }

                // Only plan is listed, so chair's entry and file are removed while plan's survive.
                CacheManager.UpdateCacheInventoryStock(new[] { plan });
                Assert.False(File.Exists(chairFile));
                Assert.Null(CacheManager.GetCache(chair, true));
                Assert.True(File.Exists(planFile));
                CacheManager.UnregisterCache(new[] { plan });
                Assert.False(File.Exists(planFile));
                Assert.False(CacheManager.Exist(plan));
                // inventoryList.csv sits in the cache root above the "/File/" folder and must no
                // longer mention the unregistered file.
                Assert.DoesNotContain("plan.bin", File.ReadAllText(planFile.Substring(0, planFile.IndexOf("/File/")) + "/inventoryList.csv"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previous);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void PlUploadSendsTheFileInChunks()
        {
            // 2500 seeded bytes at a 1024-byte chunk size give chunks of 1024, 1024 and 452, so
            // three chunks.
            byte[] data = new byte[2500];
            new System.Random(5).NextBytes(data);
            string file = Path.Combine(Path.GetTempPath(), "tb-plan-" + Guid.NewGuid().ToString("N") + ".dat");
            File.WriteAllBytes(file, data);
            List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();
            int failed = 0;
            using (Listener server = new Listener((request, body) =>
            {
                DefaultHttpContext context = new DefaultHttpContext();
                context.Request.ContentType = request.ContentType;
                context.Request.Body = new MemoryStream(body);
                IFormCollection form;
                // The multipart body is parsed with ASP.NET's form reader. A body it cannot parse
                // gets a 500.
                try { form = context.Request.ReadFormAsync().GetAwaiter().GetResult(); } catch (Exception) { return null; }
                // Short-circuit again: only the first attempt at chunk 1 fails, so the server sees
                // chunks 0, 1, 1, 2, which is four requests and three successful posts.
                if (form["chunk"] == "1" && failed++ == 0)
                {
                    return null;
                }
                MemoryStream file = new MemoryStream();
                form.Files["file"].CopyTo(file);
                Dictionary<string, string> fields = form.Keys.ToDictionary(key => key, key => form[key].ToString());
                // Latin-1 maps each byte to one char, so the chunk's bytes round-trip through a
                // string unchanged.
                fields["file"] = Encoding.Latin1.GetString(file.ToArray());
                // Handlers run on the listener task, so the list is locked.
                lock (posts)
                {
                    posts.Add(fields);
                }
                return Encoding.UTF8.GetBytes("{\"result\":null}");
            }))
            {
                try
                {
                    PlUploadClient.FormFile form = new PlUploadClient.FormFile(file);
                    Assert.True(PlUploadClient.UploadFile(server.Url + "upload", form, 1024));
                    Assert.True(form.Success);
                    Assert.Equal(4, server.Paths.Count);
                    Assert.Equal(new[] { "0", "1", "2" }, posts.Select(p => p["chunk"]));
                    Assert.All(posts, p => Assert.Equal(Path.GetFileName(file), p["name"]));
                    Assert.All(posts, p => Assert.Equal("3", p["chunks"]));
                    // The successful chunks, joined in order, rebuild the original 2500 bytes.
                    Assert.Equal(data, Encoding.Latin1.GetBytes(string.Concat(posts.Select(p => p["file"]))));

                    PlUploadClient.FormFile missing = new PlUploadClient.FormFile(file + ".none");
                    // For a file that does not exist, the default chunk size is used and the
                    // upload reports FileNotExist.
                    Assert.False(PlUploadClient.UploadFile(server.Url + "upload", missing));
                    Assert.Equal("FileNotExist", missing.Result);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}
