/*
 * Checks two HTTP jobs against a local HttpListener: the usage-statistics push and the
 * document-tagging request. ServeOnce answers one request in the background and hands back its
 * path, key header and body. Each test then asserts on what the job actually sent.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TelbeFen.MachineLearning;
using Xunit;

namespace TelbeFen.Tests
{
    public class HttpJobsTests
    {
        /// <summary>
        /// GetContext blocks until a request arrives, so it runs in Task.Run. The key comes from
        /// x-functions-key, or from Authorization when that header is absent.
        /// </summary>
        private static Task<(string path, string key, string body)> ServeOnce(HttpListener listener, string answer)
        {
            return Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] reply = System.Text.Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
                return (ctx.Request.Url.AbsolutePath, ctx.Request.Headers["x-functions-key"] ?? ctx.Request.Headers["Authorization"], body);
            });
        }

        [Fact]
        public void PushUsageStatsPostsTheItemsToTheConfiguredHost()
        {
            using (var listener = new HttpListener())
            {
                // A fixed port, matching the host that Statistics posts to.
                listener.Prefixes.Add("http://127.0.0.1:5115/");
                listener.Start();
                var served = ServeOnce(listener, "ok");

                new Statistics().PushUsageStats("C42", "{\"items\":[{\"application\":\"PM\",\"type\":\"open\",\"count\":\"2\"}]}");

                // Waits up to ten seconds for the request, so a job that never posts fails here
                // instead of hanging.
                Assert.True(served.Wait(10000));
                Assert.Equal("/api/SaveUsageStats", served.Result.path);
                Assert.Equal("<usage-stats-function-key>", served.Result.key);
                // The body starts with firmId and repeats the items with option added as null, in
                // the serializer's field order.
                Assert.StartsWith("{\"firmId\":\"C42\",\"items\":[{\"application\":\"PM\",\"type\":\"open\",\"option\":null,\"count\":\"2\"", served.Result.body);
            }
        }

        [Fact]
        public void DocumentTaggingPostsTheFileAndRefusesAMissingOne()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "engagement letter");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:5116/");
                listener.Start();
                var served = ServeOnce(listener, "[\"letter\"]");

                string result = new DocumentTagging().SendTaggingRequest("http://127.0.0.1:5116/tag", "Bearer t", file);

                // The tagging reply comes back wrapped as the escaped content string of a success
                // message.
                Assert.Equal("{\"message\":\"Document tagging was successful.\",\"content\":\"[\\\"letter\\\"]\",\"success\":true}", result);
                Assert.Equal(("/tag", "Bearer t", "engagement letter"), served.Result);
            }
            File.Delete(file);
            // After the file is deleted and the listener is gone, the same call returns a failure
            // result instead of throwing.
            Assert.Contains("\"success\":false", new DocumentTagging().SendTaggingRequest("http://127.0.0.1:5116/tag", "t", file));
        }
    }
}
