/*
 * Runs the game's publisher client against a local PublisherServer that each test instance creates
 * and disposes. The constructor points the base test's server address and Host at that server.
 * Every request goes through Answer, which hands over a success and a fail callback and then uses
 * WaitFor to pump engine frames until one of them fires, so replies from the HTTP thread reach the
 * single-threaded game loop. The tests cover the more-games feed, accounts and saved sessions
 * across restarts, offers and inventory, telemetry, and requests that fail when the server is gone
 * or answers 503.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The publisher's services, reached over HTTP on the server stand-in.</summary>
public class PublisherTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server and its own
    /// recorded telemetry.
    /// </summary>
    readonly PublisherServer publisher = new PublisherServer(0);

    /// <summary>
    /// The server address must be set before the Host is built, because the Host is constructed
    /// with it.
    /// </summary>
    public PublisherTests()
    {
        server = publisher.Url;
        host = new Host(server);
    }

    public override void Dispose()
    {
        // The server is closed before the base cleanup runs.
        publisher.Dispose();
        base.Dispose();
    }

    /// <summary>Runs frames, and lets the wall clock pass for the network, until the condition holds.</summary>
    static void WaitFor(Func<bool> condition)
    {
        // Each test gets 10 seconds of wall clock time; after that the assertion fails the test
        // with "timed out" rather than letting it hang.
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            // Each pass runs one engine frame so callbacks can fire, then sleeps 2 ms so network
            // replies have real time to arrive.
            Engine.Frame();
            Thread.Sleep(2);
        }
    }

    /// <summary>Makes a call with a success and a fail callback and waits for its answer.</summary>
    static (bool, JSONObject) Answer(Action<JSONCallback, JSONCallback> call)
    {
        // A null value means no callback has fired yet, which keeps "no answer" apart from
        // "failed". answer holds whichever response arrived.
        bool? succeeded = null;
        JSONObject answer = null;
        call(response => { succeeded = true; answer = response; }, response => { succeeded = false; answer = response; });
        WaitFor(() => succeeded != null);
        // WaitFor returns only once succeeded is set, so .Value does not throw here.
        return (succeeded.Value, answer);
    }

    static string Result(JSONObject answer)
    {
        // Failure replies carry their reason in "result", for example "offline" or "Failed: No
        // session stored.".
        return answer.GetField("result").str;
    }

    static bool LogIn()
    {
        // Only the success flag is returned. Tests that need the reply call Answer directly.
        return Answer((ok, fail) => Pops.instance.Login("reader@example.org", "secret", ok, fail)).Item1;
    }

    [Fact]
    public void MoreGamesRendersTheFeedsAndroidEntriesWithTheirImagesAndOpensThem()
    {
        host.Start();
        MoreGamesController moreGames = MoreGamesController.instance;
        // The entries are created after the feed and its images load, so the test waits for
        // exactly two children.
        WaitFor(() => moreGames.entries.transform.childCount == 2);
        Button[] entries = moreGames.entries.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Night Shift", "Static" }, entries.Select(e => e.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
        // Every entry's sprite must be 120x80, which shows the downloaded images were applied to
        // the buttons.
        Assert.All(entries, e => Assert.Equal((120, 80), (e.GetComponentInChildren<Image>().sprite.texture.width, e.GetComponentInChildren<Image>().sprite.texture.height)));

        // Clicking the second entry clone should print a browser line with that entry's address.
        Assert.Contains("[browser] http://www.storypublisher.example/static", Printed(() => Do("click entryPrefab(Clone) 2")));
    }

    [Fact]
    public void AccountsRegisterLogInKeepTheSessionAndAuthenticateAgain()
    {
        host.Start();
        Pops pops = Pops.instance;
        JSONObject form = new JSONObject();
        form.AddField("email", "reader@example.org");
        // Registering the same email a second time goes to the fail callback with the server's
        // error text. Registering does not log in, so the user id is still the default.
        Assert.True(Answer((ok, fail) => pops.Register(form, ok, fail)).Item1);
        Assert.Equal("Email already registered.", Answer((ok, fail) => pops.Register(form, ok, fail)).Item2.GetField("error").str);
        Assert.False(pops.IsLoggedIn());
        Assert.Equal(Pops.DEFAULT_USER_ID, pops.GetUserId());

        (bool loggedIn, JSONObject session) = Answer((ok, fail) => pops.Login("reader@example.org", "secret", ok, fail));
        Assert.True(loggedIn);
        Assert.True(pops.IsLoggedIn());
        Assert.Equal("user1", pops.GetUserId());
        Assert.Equal("user1", PlayerPrefs.GetString("userid"));
        Assert.True(pops.HasSavedSession());
        // The session token from the login reply must be written to session2.dat in the save
        // folder.
        Assert.Contains(session.GetField("session").GetField("token").str, File.ReadAllText(Path.Combine(saveFolder, "session2.dat")));
        Assert.True(Answer((ok, fail) => pops.SessionAuth(ok, fail)).Item1);
        Assert.True(Answer((ok, fail) => pops.ResetPassword("reader@example.org", ok, fail)).Item1);

        // After a restart the user is not logged in, but the user id is remembered. SessionAuth
        // then logs in again from the saved session file.
        Restart();
        Assert.False(Pops.instance.IsLoggedIn());
        Assert.Equal("user1", Pops.instance.GetUserId());
        Assert.True(Answer((ok, fail) => Pops.instance.SessionAuth(ok, fail)).Item1);
        Assert.True(Pops.instance.IsLoggedIn());

        // Once the session file is deleted, SessionAuth fails locally with "Failed: No session
        // stored.".
        File.Delete(Path.Combine(saveFolder, "session2.dat"));
        Restart();
        (bool authenticated, JSONObject refused) = Answer((ok, fail) => Pops.instance.SessionAuth(ok, fail));
        Assert.False(authenticated);
        Assert.Equal("Failed: No session stored.", Result(refused));
    }

    [Fact]
    public void StoreNeedsALoginGivesOffersGratisItemsAndOwnsOnlyGrantedProducts()
    {
        host.Start();
        Pops pops = Pops.instance;
        // Without a login, inventory, products and gratis orders all fail with "offline", while
        // LoadOffers below works.
        Assert.Equal("offline", Result(Answer((ok, fail) => pops.LoadInventory(ok, fail)).Item2));
        Assert.Equal("offline", Result(Answer((ok, fail) => pops.LoadProducts(ok, fail)).Item2));
        Assert.Equal("offline", Result(Answer((ok, fail) => pops.OrderGratisOffer(1, ok, fail)).Item2));

        (bool loaded, JSONObject offers) = Answer((ok, fail) => pops.LoadOffers(ok, fail));
        Assert.True(loaded);
        PopsOffer offer = new PopsOffer(offers.GetField("offers").list[0]);
        Assert.Equal((1, "The Morning After", "chapter2"), (offer.id, offer.title, offer.StoreKey));
        Assert.Equal(new[] { "chapter2", "wallpaper" }, offer.items);

        Assert.True(LogIn());
        Assert.True(Answer((ok, fail) => pops.OrderGratisOffer(offer.id, ok, fail)).Item1);
        JSONObject inventory = Answer((ok, fail) => pops.LoadInventory(ok, fail)).Item2;
        // Ordering the gratis offer adds both of its items, and they come back under their full
        // product ids.
        Assert.Equal(new[] { "galletro_prelude1.product.chapter2", "galletro_prelude1.wallpaper" }, inventory.GetField("items").list.Select(i => i.str));

        bool done = false;
        PopsInventory.instance.LoadInventory(() => done = true);
        WaitFor(() => done);
        // PopsInventory does not report the offer as owned after the gratis order. It only does so
        // after the server grants the key directly.
        Assert.False(PopsInventory.instance.OwnsProduct(offer.key));
        publisher.Grant(pops.GetUserId(), offer.key);
        // done is reset so the second WaitFor waits for the new load instead of returning at once.
        done = false;
        PopsInventory.instance.LoadInventory(() => done = true);
        WaitFor(() => done);
        Assert.True(PopsInventory.instance.OwnsProduct(offer.key));
    }

    [Fact]
    public void TelemetryReachesTheAnalyticsAndThePublisherAndFollowsTheAppsFocus()
    {
        string started = Printed(() => host.Start());
        // A cold start logs start_game to both analytics outputs with the shared first_party,
        // trial and timezone parameters.
        Assert.Contains("[Flurry] start_game loadtype=cold, first_party=GooglePlay, is_trial=False, timezone_client=", started);
        Assert.Contains("[Amplitude] start_game loadtype=cold, first_party=GooglePlay, is_trial=False, timezone_client=", started);

        TelemetryParameters parameters = new TelemetryParameters();
        parameters.Add("chapter_id", "chapter1");
        string logged = Printed(() => TelemetryController.instance.LogEvent("chapter_start", parameters));
        Assert.Contains("[Flurry] chapter_start chapter_id=chapter1, first_party=GooglePlay, is_trial=False, timezone_client=", logged);
        Assert.Contains("[Amplitude] chapter_start chapter_id=chapter1, first_party=GooglePlay", logged);

        string zone = Environment.GetEnvironmentVariable("TZ");
        // TZ is switched to Asia/Tokyo (UTC+9) only for this call, and ClearCachedData makes the
        // runtime read the changed zone. Because the stamp must fall within a minute of UtcNow, a
        // local Tokyo time written as if it were UTC would be nine hours off and fail.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        Pops.instance.PostTelemetry("chapter_start", parameters);
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();
        WaitFor(() => publisher.Telemetry.Count == 1);
        JsonNode post = publisher.Telemetry[0];
        // The post's meta carries the platform, the install id as user_id, and the default user id
        // as the account id, because no one is logged in.
        Assert.Equal(("android", GameController.instance.GetInstallId(), Pops.DEFAULT_USER_ID),
            (post["meta"]["universe"].GetValue<string>(), post["meta"]["user_id"].GetValue<string>(), post["meta"]["paradox_account_id"].GetValue<string>()));
        Assert.Equal("chapter_start", post["data"][0]["event"].GetValue<string>());
        Assert.Equal("chapter1", post["data"][0]["key_values"][0]["chapter_id"].GetValue<string>());
        DateTime stamp = DateTime.ParseExact(post["data"][0]["timestamp"].GetValue<string>(), "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        Assert.InRange((DateTime.UtcNow - stamp).TotalMinutes, -1, 1);

        string focus = Printed(() =>
        {
            // Losing focus should log exit_game with exit_type=suspend, regaining it a hot
            // start_game, and stopping the host exit_type=exit. That makes exactly three Flurry
            // lines.
            Engine.Broadcast("OnApplicationFocus", false);
            Engine.Broadcast("OnApplicationFocus", true);
            host.Stop();
        });
        string[] events = focus.Split('\n').Where(l => l.StartsWith("[Flurry]")).ToArray();
        Assert.Equal(3, events.Length);
        Assert.StartsWith("[Flurry] exit_game session_length=", events[0]);
        Assert.Contains("exit_type=suspend", events[0]);
        Assert.StartsWith("[Flurry] start_game loadtype=hot", events[1]);
        Assert.Contains("exit_type=exit", events[2]);
    }

    [Fact]
    public void AServerThatDoesNotAnswerEndsInTheOfflinePath()
    {
        // With the server closed before start, the news feed fails with "offline" and no
        // more-games entries are created.
        publisher.Dispose();
        host.Start();
        (bool succeeded, JSONObject answer) = Answer((ok, fail) => Pops.instance.LoadNewsFeed(ok, fail));
        Assert.False(succeeded);
        Assert.Equal("offline", Result(answer));
        Assert.Equal(0, MoreGamesController.instance.entries.transform.childCount);

        using HttpListener unavailable = new HttpListener();
        unavailable.Prefixes.Add(server);
        unavailable.Start();
        System.Threading.Tasks.Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = unavailable.GetContext();
                context.Response.StatusCode = 503;
                context.Response.Close();
            }
        });
        Assert.False(LogIn());
        Assert.False(Pops.instance.IsLoggedIn());
    }
}
