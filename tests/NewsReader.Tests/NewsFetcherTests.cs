/*
 * Tests NewsFetcher against a local HTTP server that returns a fixed RSS body. Each test
 * subscribes to CompletedFetching, calls FetchNews with the server URL and then blocks for up to
 * ten seconds for a success flag. FeedServer can hold its first request open until it is disposed,
 * so a second fetch can be started while the first is still waiting for its response.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NewsReader.DAL;
using Xunit;

namespace NewsReader.Tests
{
    public class NewsFetcherTests
    {
        /// <summary>
        /// {0} fills both the title and the link path, and {1} fills the pubDate text.
        /// </summary>
        const string Item = "<item><title>{0}</title><link>http://example.com/{0}</link>"
            + "<description>text</description><pubDate>{1}</pubDate></item>";

        static string Feed(string items)
        {
            return "<rss><channel>" + items + "</channel></rss>";
        }

        [Fact]
        public void RefreshWhileFetchingStartsAgainAndListsNewestFirst()
        {
            // The older item comes first in the feed, so expecting "newer" first checks ordering
            // by date rather than by feed order.
            string feed = Feed(string.Format(Item, "older", "Mon, 01 Dec 2025 10:00:00 GMT")
                + string.Format(Item, "newer", "Tue, 02 Dec 2025 10:00:00 GMT"));
            using (var server = new FeedServer(feed, holdFirstRequest: true))
            {
                var fetcher = new NewsFetcher(Guid.NewGuid());
                var results = new BlockingCollection<bool>();
                fetcher.CompletedFetching += (success, e) => results.Add((bool)success);

                fetcher.FetchNews("top stories", server.Url);
                // Waiting here makes the second FetchNews call happen while the first response is
                // still held.
                server.FirstRequestArrived.Wait(TimeSpan.FromSeconds(10));
                fetcher.FetchNews("top stories", server.Url);

                // Only one result is taken; the held first request is released only by Dispose at
                // the end of the using block.
                Assert.True(results.TryTake(out bool success, TimeSpan.FromSeconds(10)));
                Assert.True(success);
                Assert.Equal(new[] { "newer", "older" }, fetcher.DataSource.Select(i => i.Title));
                Assert.Equal("http://example.com/newer", fetcher.DataSource[0].Permalink);
            }
        }

        [Fact]
        public void ItemWithoutTitleReportsFailure()
        {
            // The item has no title element, and the test expects CompletedFetching to report
            // false.
            string feed = Feed("<item><link>http://example.com/a</link><description>text</description>"
                + "<pubDate>Mon, 01 Dec 2025 10:00:00 GMT</pubDate></item>");
            using (var server = new FeedServer(feed, holdFirstRequest: false))
            {
                var fetcher = new NewsFetcher(Guid.NewGuid());
                var results = new BlockingCollection<bool>();
                fetcher.CompletedFetching += (success, e) => results.Add((bool)success);

                fetcher.FetchNews("top stories", server.Url);

                Assert.True(results.TryTake(out bool success, TimeSpan.FromSeconds(10)));
                Assert.False(success);
            }
        }

        /// <summary>
        /// Serves one feed on loopback; the first request can be held until the server is disposed.
        /// </summary>
        sealed class FeedServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly ManualResetEventSlim release = new ManualResetEventSlim();
            public readonly ManualResetEventSlim FirstRequestArrived = new ManualResetEventSlim();
            public string Url { get; private set; }

            public FeedServer(string feed, bool holdFirstRequest)
            {
                // Binding to port 0 lets the system pick a free port, which is freed again before
                // HttpListener takes it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://localhost:" + port + "/feed";
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                byte[] body = Encoding.UTF8.GetBytes(feed);
                Task.Run(async () =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try
                        {
                            // Once Dispose closes the listener, this throws and the catch ends the
                            // accept loop.
                            context = await listener.GetContextAsync();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        // hold is read before FirstRequestArrived is set, so on a holding server
                        // only the first request waits.
                        bool hold = holdFirstRequest && !FirstRequestArrived.IsSet;
                        FirstRequestArrived.Set();
                        // Each response runs on its own task, so a held request does not stop
                        // later requests from being accepted.
                        _ = Task.Run(() =>
                        {
                            if (hold)
                            {
                                release.Wait();
                            }
                            try
                            {
                                context.Response.OutputStream.Write(body, 0, body.Length);
                                context.Response.Close();
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                });
            }

            public void Dispose()
            {
                // Releasing the held request before closing the listener lets it try its write;
                // any failure is swallowed by its catch.
                release.Set();
                listener.Close();
            }
        }
    }
}
