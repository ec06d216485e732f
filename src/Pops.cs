/*
 * Singleton MonoBehaviour that sends account, inventory, product, offer, news feed, password reset
 * and telemetry requests through the static PopsHTTP helper. Endpoint URLs come from the static
 * routes table, which BuildRoutes (run in Awake) must fill before any request method indexes it.
 * The session object is the shared login state: Login sets it and persists it to a file and
 * PlayerPrefs, SessionAuth can restore it from that file, and authorized calls put its token into
 * an Authorization header. Focus and quit callbacks keep a telemetry session id and start time and
 * log start and exit events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.IO;
using BestHTTP;

//----------------------------------------------------------------------------
// Pops. Use this class for retriving and saving data to our services.
//  DO NOT add game specific logic here. Only logic share between games.
//----------------------------------------------------------------------------
public class Pops : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; other components reach the service through it, as PopsInventory does
    /// with Pops.instance.LoadProducts.
    /// </summary>
    public static Pops instance;

	/// <summary>
	/// Returned by GetUserId when there is no session and no stored userid; HasNeverLoggedIn
	/// compares against it.
	/// </summary>
	public const string DEFAULT_USER_ID = "1234";

    /// <summary>
    /// Null means logged out for IsLoggedIn and the request guards. When set, it holds at least
    /// token, timestamp and userid, the fields SaveSession writes and LoadSession restores.
    /// </summary>
    private JSONObject session;

	/// <summary>
	/// Stays false until the first focus gain, so OnApplicationFocus reports that first gain as a
	/// cold start and later gains as hot starts.
	/// </summary>
	private bool hasDoneColdStart;

    /// <summary>
    /// Static, so it is shared by every Pops instance; the request methods index it directly, and a
    /// missing key throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Route, string> routes = new Dictionary<Route, string>();

    /// <summary>
    /// Embedded in several routes and stripped from item keys by PopsOffer.
    /// </summary>
    public static string gameId = "galletro_prelude1";
    /// <summary>
    /// Sent with gratis orders and telemetry; Awake overwrites the initial value through
    /// InitTelemetry.
    /// </summary>
    public static string universe = "mobile";

    /// <summary>
    /// Read by SandboxPath while BuildRoutes concatenates URLs, so changing it only takes effect on
    /// the next BuildRoutes call.
    /// </summary>
    private bool isSandbox = true;

	/*
    * This is not a good way to handle this. We should look for another 
    * solution.
    */
	private string salt = "PASSWORD_SALT_PLACEHOLDER";
	/// <summary>
	/// Appended to Application.persistentDataPath; the leading slash puts the file inside that
	/// folder.
	/// </summary>
	private string sessionPath = "/session2.dat";

	/// <summary>
	/// Last focus status seen, so that OnApplicationFocus reacts only to transitions and not to
	/// repeated calls with the same status.
	/// </summary>
	private bool focus;
	/// <summary>
	/// Regenerated on each focus gain and sent as application_session_id in every telemetry post.
	/// </summary>
	private Guid telemetrySessionId;
	/// <summary>
	/// Start of the current telemetry session; exit events report the whole seconds elapsed since
	/// this time.
	/// </summary>
	private DateTime telemetrySessionTime;

    // Init
	void Awake()
	{
		//If we don't currently have a game control...
		if (instance == null)
		{
			//...set this one to be it...
			DontDestroyOnLoad(this);
			instance = this;
		}
		//...otherwise...
		else if (instance != this)
		{
			//...destroy this one, because we don't need another.
			Destroy(this);
		}

        // false selects the non-sandbox paths.
        BuildRoutes(false);
		InitTelemetry();
	}

    // Init telemetry.
    public void InitTelemetry()
    {
		// Overwrites the static initial value, so telemetry and orders carry this universe from
		// Awake onward.
		universe = "android";
    }

    private IEnumerator TestConnection()
    {
        while (true)
        {
            HTTPRequest request = new HTTPRequest(new Uri("https://api.publisher.example/"));
            request.Send();
            yield return StartCoroutine(request);

            yield return new WaitForSeconds(5);
            Debug.Log("Test: " + request.Response);
            Debug.Log("req state: " + request.State);

        }

    
    }

    // When we get access to the siste we can use sandbox for testing.
    public void BuildRoutes(bool isSandbox)
    {
        // Stored first because SandboxPath reads the field while the URLs below are built.
        this.isSandbox = isSandbox;
        // Clearing is required on repeated calls, because Dictionary.Add throws ArgumentException
        // on a key that already exists.
        routes.Clear();
        // The first four routes insert SandboxPath after the host, e.g. "sandbox/" before
        // "accounts/" when the flag is true. The remaining routes do not depend on the flag.
        routes.Add(Route.LOGIN, "https://api.publisher.example/" + SandboxPath() + "accounts/sessions/" + gameId);
        routes.Add(Route.REGISTER, "https://api.publisher.example/" + SandboxPath() + "accounts/");
        routes.Add(Route.AUTH, "https://api.publisher.example/" + SandboxPath() + "accounts/auth");
        routes.Add(Route.GET_INVENTORY, "https://api.publisher.example/" + SandboxPath() + "inventory");
        routes.Add(Route.GET_OFFERS, "https://api.publisher.example/bertil/offers/" + gameId + "_stage");
        routes.Add(Route.ORDER_GRATIS_OFFER, "https://api.publisher.example/bertil/gratis");
        routes.Add(Route.NEWS_FEED, "https://services.publisher.example/head/feeds/" + gameId + "/feed.json");
		routes.Add(Route.EPUB_FILE, "https://files.publisher.example/epub/");
        routes.Add(Route.TELEMETRY, "https://telemetry.publisher.example/v2/sandbox/" + gameId);
        routes.Add(Route.RESET_PASSWORD, "https://api.publisher.example/accounts/password-reset");
		routes.Add(Route.GET_OWNED_PRODUCTS, "https://api.publisher.example/inventory/products");
    }

    //------------------------------------------------------------------------
    //			Accounts
    //------------------------------------------------------------------------
    public void Login(
        string email,
        string password,
        JSONCallback successCallback = null,
        JSONCallback failCallback = null)
    {
        // Cleared up front, so IsLoggedIn reports false while the request is pending and stays
        // false if it fails.
        session = null;
        Debug.Log("email: " + email);

        // The server receives only the lowercase hex SHA-256 of the password concatenated with the
        // salt, never the plain password.
        string hashedPassword = Sha256_hash(password + this.salt);
        string address = routes[Route.LOGIN];
        // The Authorization header carries a JSON string, not a standard scheme token.
        string authorization = GetHawkAuthData(email, hashedPassword);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", authorization);

		PopsHTTP.PUT(address, headers,
			response => {
			    // The session is stored and saved before the caller's callback runs, so that
			    // callback already sees IsLoggedIn() as true and can use GetUserId.
			    session = response.GetField("session");
				SaveSession();
			    if (successCallback != null)
			    {
			        successCallback.Invoke(response);
			    }
			},
			failCallback
        );
    }

    // Would be less error prone to use a delegate data type.
    public void Register(JSONObject form, JSONCallback successCallback = null, JSONCallback failCallback = null)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();

        // No Authorization header is sent; the form is posted as its JSON text.
        PopsHTTP.POST(routes[Route.REGISTER], form, headers, successCallback, failCallback);

    }

	/// <summary>
	/// Tries the in-memory session first, then the saved file, and otherwise fails locally without
	/// a request.
	/// </summary>
	public void SessionAuth(JSONCallback successCallback = null, JSONCallback failCallback = null)
	{
        if (session != null)
        {
            string authorization = GetSessionAuthData();

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", authorization);
            PopsHTTP.GET(routes[Route.AUTH], headers, successCallback, failCallback);
        }
        else if (File.Exists(Application.persistentDataPath + sessionPath))
        {
            // If the file cannot be parsed, the session stays null and GetSessionToken yields an
            // empty token, so the request is still sent with an empty token.
            LoadSession();

            string authorization = GetSessionAuthData();

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", authorization);
            PopsHTTP.GET(routes[Route.AUTH], headers, successCallback, failCallback);
        }
        else { 
            // Local failure shaped like a server reply, with a result field, so that fail
            // callbacks can read it the same way.
            JSONObject onFail = new JSONObject();
            onFail.AddField("result", "Failed: No session stored.");
            if (failCallback != null)
            {
                failCallback.Invoke( onFail);
            }
        }
    }

	//------------------------------------------------------------------------
	//			Inventory
	//------------------------------------------------------------------------
    // Fetch inventory for logged in user.
    public void LoadInventory(JSONCallback successCallback = null, JSONCallback failCallback = null)
    {
        // Guard shared with the other authorized calls: when logged out, the fail callback gets
        // result "offline" at once and no request is sent.
        if (!IsLoggedIn()) {
            HandleNotLoggedIn(failCallback);
            return;
        }

        string authorization = GetSessionAuthData();

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", authorization);
        PopsHTTP.GET(routes[Route.GET_INVENTORY], headers, successCallback, failCallback);
	}

	//------------------------------------------------------------------------
	//			Products
	//------------------------------------------------------------------------
	// Fetch owned products for logged in user.
	public void LoadProducts(JSONCallback successCallback = null,
	                         JSONCallback failCallback = null)
	{
		if (!IsLoggedIn())
		{
			HandleNotLoggedIn(failCallback);
			return;
		}

		string authorization = GetSessionAuthData();

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", authorization);
		PopsHTTP.GET(routes[Route.GET_OWNED_PRODUCTS],
		             headers,
		             successCallback,
		             failCallback);
	}

    //------------------------------------------------------------------------
    //			Offers
    //------------------------------------------------------------------------
    // Fetch current offers.
    public void LoadOffers(
		JSONCallback successCallback = null,
		JSONCallback failCallback = null)
	{
		// No need for authorization.
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Only the header set here and the user agent are sent; offers need no session.
		headers.Add("Content-Type", "application/json");
		PopsHTTP.GET(routes[Route.GET_OFFERS], headers, successCallback, failCallback);
	}

    public void OrderGratisOffer(int offerId, JSONCallback successCallback = null, JSONCallback failCallback = null)
    {
        if (!IsLoggedIn()) {
            HandleNotLoggedIn(failCallback);
            return;
        }

		Debug.Log("Try Order Gratis Offer.");
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		Debug.Log("Offer id: " + offerId);

		// Body fields: universe, userid and the numeric offer id. userid falls back to the
		// PlayerPrefs value or the default, as GetUserId does.
		JSONObject postData = new JSONObject();
		postData.AddField("universe", universe);
		postData.AddField("userid", GetUserId());
		postData.AddField("offer", offerId);

		PopsHTTP.POST(routes[Route.ORDER_GRATIS_OFFER], postData, headers, successCallback, failCallback);
    }

    //------------------------------------------------------------------------
    //			News Feed
    //------------------------------------------------------------------------
    // Currently public so we can load it in our main menu.
    public void LoadNewsFeed(JSONCallback successCallback = null,
        JSONCallback failCallback = null)
    {
        Debug.Log("Load News Feed.");
		Dictionary<string, string> headers = new Dictionary<string, string>();

		// Sends an empty header set, so PopsHTTP adds only its user agent.
		PopsHTTP.GET(routes[Route.NEWS_FEED], headers, successCallback, failCallback);

    }

	//------------------------------------------------------------------------
	//			Telemetry
    //------------------------------------------------------------------------
	public void PostTelemetry(string eventName, TelemetryParameters parameters = null)
	{
        // Posted body has the form {meta:{...}, data:[{timestamp, event, key_values:[...]}]}, with
        // one event per call.
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

		JSONObject meta = new JSONObject();
		meta.AddField("paradox_account_id", GetUserId());
		meta.AddField("universe", universe);
        // GameController.instance must exist when telemetry is posted, or this line throws
        // NullReferenceException.
        meta.AddField("user_id", GameController.instance.GetInstallId());
		meta.AddField("application_session_id", telemetrySessionId.ToString());
		meta.AddField("application_version", Application.version);

		Debug.Log(meta);
		if (parameters == null)
		{
			// A missing parameter set becomes an empty one, so key_values is sent as an empty
			// array.
			parameters = new TelemetryParameters();	
		}
             
		// Each parameter is a one-field object, so the array looks like [{"loadtype":"hot"}] and
		// not like one merged object.
		JSONObject key_values = JSONObject.arr;

        foreach (JSONObject param in parameters.Parameters)
        {
            key_values.list.Add(param);

        }

        JSONObject eventData = new JSONObject();
		// UTC time to whole seconds with a literal Z; the invariant culture keeps the digits and
		// separators independent of the device locale.
		eventData.AddField("timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
		eventData.AddField("event", eventName);
		eventData.AddField("key_values", key_values);

		JSONObject events = JSONObject.arr;

		events.Add(eventData);

		JSONObject postData = new JSONObject();

		postData.AddField("meta", meta);
		postData.AddField("data", events);

        // No callbacks are passed, so the outcome is only logged by HandleResponse.
        PopsHTTP.POST(routes[Route.TELEMETRY], postData, headers);
	}

    //------------------------------------------------------------------------
    //			Reset Password
    //------------------------------------------------------------------------
    public void ResetPassword(string email,
        JSONCallback successCallback = null,
        JSONCallback failCallback = null)
    {

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        // Body has the email and the name of the mail template the server should use.
        JSONObject post = new JSONObject();
        post.AddField("email", email);
        post.AddField("emailTemplate", "default-paradox-reset-email");

        PopsHTTP.POST(routes[Route.RESET_PASSWORD], post, headers, successCallback, failCallback);

    }

    //------------------------------------------------------------------------
    //  Save and load session with serialization.
    //------------------------------------------------------------------------

    private void LoadSession()
    {
        SessionData data;
        // Only ArgumentException, which JsonUtility throws on malformed JSON, is caught. On that
        // error or on a null result, the current session is left unchanged.
        try
        {
            data = JsonUtility.FromJson<SessionData>(File.ReadAllText(Application.persistentDataPath + sessionPath));
        }
        catch (ArgumentException)
        {
            return;
        }
        if (data == null)
        {
            return;
        }

		// The rebuilt session holds only these three fields; any other fields from the login
		// response are not restored.
		session = new JSONObject();
		session.SetField("timestamp", data.timestamp);
		session.SetField("token", data.token);
		session.SetField("userid", data.userid);

    }
    // Saves session token, timestamp, userid. There is no need to store the data.userstatus etc.
	// User PlayerPrefs for storing userid
    private void SaveSession()
    {
        SessionData data = new SessionData();

        // Login and the session object are the only sources of data; calling this with no session
        // throws instead of writing an empty file.
        if (session == null)
        {
            throw new Exception("Can't save null session.");
        }

		// A missing field is stored as an empty string instead of null.
		session.GetField(out data.userid, "userid", string.Empty);
		session.GetField(out data.token, "token", string.Empty);
		session.GetField(out data.timestamp, "timestamp", string.Empty);

        // The userid also goes to PlayerPrefs, so GetUserId can return it when no session is in
        // memory.
        PlayerPrefs.SetString("userid", data.userid);
        PlayerPrefs.Save();
		// Overwrites any earlier session file.
		File.WriteAllText(Application.persistentDataPath + sessionPath, JsonUtility.ToJson(data));
    }

    //------------------------------------------------------------------------
    //    Auth String Generators (Move these to sutiable class.)
    //------------------------------------------------------------------------
	// Generate session auth data.
	private string GetSessionAuthData()
	{
		string token = GetSessionToken();
   
		// The token is inserted as is. For example, token abc gives {"session":{"token":"abc"}},
		// and an empty token gives an empty string value.
		string credentials =
"{\"session\":{\"token\":\"" + token + "\"" +
"}}";
		return credentials;
	}

	// Hawk auth json string.
	private string GetHawkAuthData(string email, string saltedAndHashedPassword) {
        // Produces {"hawk":{"email":...,"sha256(password+salt)":...}}; the second key name is the
        // literal text shown, and the values are inserted unescaped.
        string credentials =
"{\"hawk\":{\"email\":\"" + email + "\"," +
"\"sha256(password+salt)\":\"" + saltedAndHashedPassword + "\"" +
"}}";
		return credentials;
	}

    /// <summary>
    /// Hashes the UTF-8 bytes of value and writes each byte as two lowercase hex digits (byte 10
    /// becomes "0a"), so the result is always 64 characters.
    /// </summary>
    private static string Sha256_hash(string value)
    {
        StringBuilder Sb = new StringBuilder();

        using (SHA256 hash = SHA256.Create())
        {
            Encoding enc = Encoding.UTF8;
            byte[] result = hash.ComputeHash(enc.GetBytes(value));

            foreach (byte b in result)
                Sb.Append(b.ToString("x2"));
        }

        return Sb.ToString();
    }

    //------------------------------------------------------------------------
    //   Nuts and bolts
    //------------------------------------------------------------------------
    private string GetSessionToken()
	{
        // Logged-out callers get an empty token instead of an exception.
        if (session == null) {
            return string.Empty;
        }
		string token;
		session.GetField(out token, "token", string.Empty);
		return token;
	}

	private string GetSessionTimeStamp()
	{
        if (session == null)
        {
            return string.Empty;
        }
        string timestamp;
		session.GetField(out timestamp, "timestamp", string.Empty);
		return timestamp;
	}

    /// <summary>
    /// Lookup order: in-memory session, then the userid saved by SaveSession in PlayerPrefs, then
    /// DEFAULT_USER_ID. With a session present, a missing userid field yields an empty string.
    /// </summary>
    public string GetUserId()
    {
        if (session == null) {
			if (PlayerPrefs.HasKey("userid"))
			{
				return PlayerPrefs.GetString("userid");
			}
        
            return DEFAULT_USER_ID;
        }
		string id;
		session.GetField(out id, "userid", string.Empty);
        return id;
    }
		
    //------------------------------------------------------------------------
    //    Various Helpers
    //------------------------------------------------------------------------
    public bool IsLoggedIn()
    {
        Debug.Log("IsLoggedIn Session:  " + session);
        // Checks only the in-memory session; a saved session file counts only after SessionAuth
        // has loaded it.
        return session != null;
    }
	
    public bool HasNeverLoggedIn() {
        // True when there is no session and either no userid is stored or the stored one equals
        // the default.
        return session == null && GetUserId() == DEFAULT_USER_ID;
    }

    public bool HasSavedSession()
    {
        // Reports only that the file exists; SessionAuth may still fail to parse it.
        return File.Exists(Application.persistentDataPath + sessionPath);
    }

    private string SandboxPath()
    {
        // The trailing slash lets the result sit directly between the host and the next path
        // segment, and the empty string leaves the URL unchanged.
        if (isSandbox) return "sandbox/";
        else return string.Empty;
    }

    private void HandleNotLoggedIn(JSONCallback callback )
    {
        // Same shape as the offline reply from PopsHTTP.HandleResponse, so fail callbacks handle
        // both alike.
        JSONObject response = new JSONObject();
        response.AddField("result", "offline");

        if (callback != null)
        {
            callback.Invoke(response);
        }
    }

	private void OnApplicationFocus(bool focusStatus)
	{
		TelemetryParameters parameters = new TelemetryParameters();
		// The hot branch must be tested before the cold one, because the cold condition also
		// matches every later focus gain. Example: the first gain logs cold, and a loss followed
		// by a gain logs hot.
		if (focusStatus && hasDoneColdStart && focus == false)
		{
			// Each focus gain starts a new telemetry session id and start time, used by
			// PostTelemetry and by the exit events.
			telemetrySessionTime = DateTime.Now;
			telemetrySessionId = Guid.NewGuid();
            ResetNotifications();

			Debug.Log("On Application hot start");

			parameters.Add("loadtype", "hot");
            TelemetryController.instance.LogEvent("start_game", parameters);

		}
		else if (focusStatus && focus == false){
			// App was restored.
			telemetrySessionTime = DateTime.Now;
			telemetrySessionId = Guid.NewGuid();
			hasDoneColdStart = true;
            ResetNotifications();

			Debug.Log("On Application cold start");

			parameters.Add("loadtype", "cold");
            TelemetryController.instance.LogEvent("start_game", parameters);

		}

		else if (focusStatus == false && focus)
		{
			Debug.Log("On Application pause");
			TimeSpan totalSessionTime = DateTime.Now - telemetrySessionTime;
			// Whole seconds since the last focus gain; the cast truncates, so 330.7 seconds is
			// logged as 330.
			parameters.Add("session_length", (int)totalSessionTime.TotalSeconds);            
			parameters.Add("exit_type", "suspend");
            TelemetryController.instance.LogEvent("exit_game", parameters);
		}

		// Recorded after the branches so that the next call compares against this status.
		focus = focusStatus;
	}
	void OnApplicationQuit()
	{
		TelemetryParameters parameters = new TelemetryParameters();
		Debug.Log("On Application quit");
		// Measured from the last focus gain, the same start time as the suspend event.
		TimeSpan totalSessionTime = DateTime.Now - telemetrySessionTime;
		parameters.Add("session_length", (int)totalSessionTime.TotalSeconds);
		parameters.Add("exit_type", "exit");
        TelemetryController.instance.LogEvent("exit_game", parameters);
	}

    private void ResetNotifications() {
    }

    public bool IsApplicationInFocus() {
        // Last status recorded by OnApplicationFocus; it is false before the first focus event.
        return focus;
    }

}
//----------------------------------------------------------------------------
// SessionData (Used for Serialization)
//----------------------------------------------------------------------------

[Serializable]
class SessionData
{
	/// <summary>
	/// Public fields so that JsonUtility serializes them; their names are the keys in the session
	/// file that LoadSession reads.
	/// </summary>
	public string userid;
	public string token;
	public string timestamp;
}
//----------------------------------------------------------------------------
// HTTPPopsRequest. Wrapper for request.
//----------------------------------------------------------------------------
public class PopsHTTP
{
    /// <summary>
    /// Turns POST bodies into UTF-8 bytes.
    /// </summary>
    private static UTF8Encoding encoding = new UTF8Encoding();
    /// <summary>
    /// Sent with every request through AddUserAgentHeader.
    /// </summary>
    private static string USER_AGENT = "cleopatra/1.0";

//----------------------------------------------------------------------------
// GET
//----------------------------------------------------------------------------
    public static void GET(string address, Dictionary<string, string> headers, JSONCallback successCallback = null, JSONCallback failCallback = null)
    {
        // The lambda runs when BestHTTP finishes and forwards the caller's callbacks to
        // HandleResponse. Send returns at once, so results arrive asynchronously.
        HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Get, (originalRequest, response) => HandleResponse(originalRequest, response, successCallback, failCallback));
        
    foreach(KeyValuePair<string, string> header in headers) {
            request.AddHeader(header.Key, header.Value);
            
        }
        AddUserAgentHeader(request);
        // Two-second connect timeout, the same for every method; a request that gets no response
        // reaches HandleResponse with a null response.
        request.ConnectTimeout = TimeSpan.FromSeconds(2);
        request.Send();
    }
    //-------------------------------------------------------------------------
    // PUT
    //-------------------------------------------------------------------------
    public static void PUT(string address, Dictionary<string, string> headers, JSONCallback successCallback = null, JSONCallback failCallback = null)
    {
        // No body is set; a PUT carries its credentials only in the headers, as Login does.
        HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Put, (originalRequest, response) => HandleResponse(originalRequest, response, successCallback, failCallback));
        foreach(KeyValuePair<string, string> header in headers) {
            request.AddHeader(header.Key, header.Value);
        }
        AddUserAgentHeader(request);
        request.ConnectTimeout = TimeSpan.FromSeconds(2);
        request.Send();
    }

//----------------------------------------------------------------------------
// POST
//----------------------------------------------------------------------------
	public static void POST(string address, JSONObject postData, Dictionary<string, string> headers, JSONCallback successCallback = null, JSONCallback failCallback = null)
	{
		HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Post, (originalRequest, response) => HandleResponse(originalRequest, response, successCallback, failCallback));
        foreach (KeyValuePair<string, string> header in headers) {
            request.AddHeader(header.Key, header.Value);
        }

        AddUserAgentHeader(request);
        // The body is the JSON text in UTF-8. A Content-Type header is sent only if the caller put
        // one in headers.
        request.RawData = encoding.GetBytes(postData.ToString());
        request.ConnectTimeout = TimeSpan.FromSeconds(2);
        request.Send();
	}
	private static void HandleResponse(HTTPRequest originalRequest, HTTPResponse response, JSONCallback successCallback, JSONCallback failCallback)
	{
		// A null response means no HTTP response was received; fail callbacks get result
		// "offline", the same shape that Pops.HandleNotLoggedIn produces.
		if (response == null) {
			Debug.Log("We are not connected!");
			if (failCallback != null) {
                JSONObject fail = new JSONObject();
                fail.SetField("result", "offline");
				failCallback.Invoke(fail);			
			}
			return;
		}

        Debug.Log("ResponseData: " + response.DataAsText);
		// The body text is parsed as JSON whatever the status, so fail callbacks also receive the
		// server's error body.
		JSONObject responseObj = new JSONObject(response.DataAsText);
		string result;
		responseObj.GetField(out result, "result", string.Empty);

		// Either check alone fails the request. For example, a success status with result
		// "Failure" goes to the fail callback, and so does a non-success status whose body has no
		// result field.
		if (result == "Failure" || !response.IsSuccess)
		{
			Debug.Log("Failed request.");
			Debug.Log(responseObj);
			if (failCallback != null)
			{
                
				failCallback.Invoke(responseObj);
			}
		}
		else
		{
			Debug.Log("Success request.");
			Debug.Log(responseObj);
			if (successCallback != null)
			{
				successCallback.Invoke(responseObj);				
			}
		}
	}

    private static void AddUserAgentHeader(HTTPRequest request) {
        request.AddHeader("user-agent", USER_AGENT);

    }
}
