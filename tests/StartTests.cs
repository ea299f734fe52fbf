/*
 * Runs the player as its own dotnet process against a fresh test server and an empty temporary
 * data folder, feeds it scripted commands on standard input and checks the lines it prints.
 * Expected site titles and tutorial page counts come from the ShopData loaded from the test data
 * folder. A test that runs the player twice on the same folder sees what the first run saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using ShopServer;
using Xunit;

namespace Tests
{
    using Assert = Xunit.Assert;

    /// <summary>
    /// The program's start, run as the user runs it: the player as its own process on a fresh
    /// device folder, commands on its touch screen, against the server stand-in.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own server and device
        /// folder; Dispose removes both.
        /// </summary>
        readonly ServerFixture server = new ServerFixture();
        readonly ShopData shop = ShopData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        readonly string device = Path.Combine(Path.GetTempPath(), "tc-device-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            server.Dispose();
            if (Directory.Exists(device))
            {
                Directory.Delete(device, true);
            }
        }

        /// <summary>
        /// Sends the commands as newline-separated lines followed by "quit", then closes standard
        /// input so the player ends. Standard error is read asynchronously and discarded so a full
        /// pipe cannot block it. Standard output is read to the end before the 30-second exit wait,
        /// and trailing carriage returns are trimmed from each line.
        /// </summary>
        string[] RunPlayer(params string[] commands)
        {
            // Uses the host from DOTNET_HOST_PATH when it is set, and otherwise dotnet from the
            // PATH.
            ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add("--server");
            start.ArgumentList.Add(server.BaseUrl);
            // Points the player's persistent data at the per-test folder, where it writes
            // PlayerPrefs.json.
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = device;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process player = Process.Start(start))
            {
                player.ErrorDataReceived += (sender, e) => { };
                player.BeginErrorReadLine();
                player.StandardInput.WriteLine(string.Join("\n", commands.Concat(new[] { "quit" })));
                player.StandardInput.Close();
                string output = player.StandardOutput.ReadToEnd();
                Assert.True(player.WaitForExit(30000));
                return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
        }

        static string WebViewLine(string[] lines)
        {
            // Single makes the test fail unless exactly one web view line was printed.
            return lines.Single(l => l.StartsWith("  UIView_UniWebView/webGo web ", StringComparison.Ordinal));
        }

        void AssertHomePageShown(string[] lines)
        {
            string home = WebViewLine(lines);
            Assert.Matches("url=\"" + Regex.Escape(server.BaseUrl) + "[^\"]*/app/homepage/index\"", home);
            Assert.Contains(string.Format("title=\"{0}\" shown", shop.Site.Title), home);
        }

        [Fact]
        public void HomePageIsLoadedAtStart()
        {
            AssertHomePageShown(RunPlayer("click UIView_AppStart/btnSkip", "wait 1.5", "show"));
        }

        [Fact]
        public void TutorialOpensOnFirstStartOnlyWithServersPagesAndSkipReturnsHome()
        {
            string[] first = RunPlayer("wait 2", "show", "click UIView_AppStart/btnSkip", "wait 1.5", "show");

            // The last web view heading divides the first run's output into the tutorial part and
            // the part after Skip.
            int split = Array.LastIndexOf(first, "view UIView_UniWebView (Views)");
            string[] tutorial = first.Take(split).ToArray();
            Assert.Contains("view UIView_AppStart (Views)", tutorial);
            // There must be one page indicator line for each page of the App_NewComer tutorial.
            Assert.Equal(shop.FindTutorial("App_NewComer").PageCount, tutorial.Count(l => l.Contains("/pageIndexTips/pageIndexCirclePre")));
            Assert.DoesNotContain("view UIView_AppStart (Views)", first.Skip(split));
            AssertHomePageShown(first.Skip(split).ToArray());
            string prefs = File.ReadAllText(Path.Combine(device, "PlayerPrefs.json"));
            // The first run stores NONEW under App_NewComer, and the second run on the same folder
            // then goes straight to the home page.
            Assert.Equal("NONEW", JsonDocument.Parse(prefs).RootElement.GetProperty("App_NewComer").GetString());

            string[] second = RunPlayer("wait 1.5", "show");
            Assert.DoesNotContain("view UIView_AppStart (Views)", second);
            AssertHomePageShown(second);
        }

        [Fact]
        public void RedirectLinkLoadsItsTargetOnTheShopsServerOnly()
        {
            string target = server.BaseUrl + "app/shoppingcart/index";
            string link = server.SchemeLink("Redirect?TARGET=" + Uri.EscapeDataString(target));

            string[] lines;
            using (ServerFixture other = new ServerFixture())
            {
                // This link targets the other server. After it is loaded, the web view must still
                // show the shopping cart from the first link.
                string elsewhere = server.SchemeLink("Redirect?TARGET=" + Uri.EscapeDataString(other.BaseUrl + "app/homepage/index"));
                lines = RunPlayer("click UIView_AppStart/btnSkip", "wait 0.5", "web " + link, "wait 1.5", "web " + elsewhere, "wait 1.5", "show");
            }

            string web = WebViewLine(lines);
            Assert.Contains(string.Format("url=\"{0}\"", target), web);
            Assert.Contains(string.Format("title=\"{0} - Shopping cart\" shown", shop.Site.Title), web);
        }
    }
}
