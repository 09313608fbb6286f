/*
 * Tests the thank-you page from end to end. Each test inserts its own visit, contact, billing and
 * order rows straight into the sales database, requests thank.aspx from the locally served site,
 * and checks the HTML, headers and stored rows it gets back. IDs travel in the query string as
 * DES-encrypted Base64, the form that Encryption64.Decrypt reverses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;
using Xunit;

// Tests of the thank-you page, requested over HTTP from the site that ./start serves, with rows of their own.
public class ThankTests
{
    const string Site = "http://127.0.0.1:8080/";
    /// <summary>
    /// Redirects are not followed, so tests can see a 302 and its Location. Cookies are off, so a
    /// request sends only the Cookie header a test sets.
    /// </summary>
    static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

    static long Sql(string sql, params object[] values)
    {
        using (var connection = new MySqlConnection("Server=localhost;Database=sales;User ID=sales;Password=sales;SslMode=None"))
        using (var command = new MySqlCommand(sql, connection))
        {
            connection.Open();
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            var scalar = command.ExecuteScalar();
            // An INSERT returns no result set, so the scalar is null and the new auto-increment ID
            // is returned instead; SELECT COUNT returns its count.
            return scalar == null ? command.LastInsertedId : Convert.ToInt64(scalar);
        }
    }

    static string Enc(object id)
    {
        // The same eight bytes serve as key and IV, as in Decrypt. EscapeDataString turns Base64
        // '+' into %2B so it does not arrive as a space.
        byte[] key = Encoding.UTF8.GetBytes("#!$z73@*"), text = Encoding.UTF8.GetBytes(id.ToString());
        using (var des = DES.Create())
            return Uri.EscapeDataString(Convert.ToBase64String(des.CreateEncryptor(key, key).TransformFinalBlock(text, 0, text.Length)));
    }

    // A visit with its contact and billing row, and an order; returns the visit and order IDs.
    static long[] Order(string notes, string pid = null)
    {
        // A null pid stores a NULL PID, so no pixel row can match this visit.
        long visit = Sql("INSERT INTO Visits (PID, VersionID, AffID) VALUES (@p0, 'v2', 'aff7')", pid);
        Sql("INSERT INTO Contacts VALUES (@p0, 'Ann', 'Lee', '1 Elm St', 'Kent', 'Dover', 'CT1 1AA', 'ann@example.com')", visit);
        Sql("INSERT INTO BillingInfo VALUES (@p0, '9f3a51c2')", visit);
        long order = Sql("INSERT INTO Orders VALUES (NULL, '2026-11-05 10:00', 19.95, 4.95, @p0)", notes);
        return new[] { visit, order };
    }

    static HttpResponseMessage Get(string query, string referrer = null, string cookie = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Site + "thank.aspx?" + query);
        if (referrer != null) request.Headers.Referrer = new Uri(referrer);
        if (cookie != null) request.Headers.Add("Cookie", cookie);
        return Http.SendAsync(request).Result;
    }

    static string Page(string query, string cookie = null) => Get(query, null, cookie).Content.ReadAsStringAsync().Result;

    /// <summary>
    /// eoid carries the label the page shows as the order ID. tm=1 turns on test mode, which skips
    /// the referrer check.
    /// </summary>
    static string Query(long[] ids) => $"vid={Enc(ids[0])}&oid={Enc(ids[1])}&eoid={Enc("EXT-" + ids[1])}&tm=1";

    [Fact]
    public void OrderConfirmationShowsContactOrderAndTotal()
    {
        var ids = Order("upsell 3");
        string page = Page(Query(ids));
        // The total is 19.95 + 4.95 = 24.90. With notes "upsell 3", the 19.95 appears in the
        // DetoxTwo row and the bill amount shows 0.00.
        foreach (var text in new[] { "Ann Lee", "1 Elm St", "Kent", "Dover", "CT1 1AA", "ann@example.com",
            $"<td id=\"elOrderID\">EXT-{ids[1]}</td>", new DateTime(2026, 11, 5).ToShortDateString(),
            "\"lblBillAmount\">0.00<", "\"lblShipAmount\">4.95<", "\"lblDetoxTwoAmount\">19.95<", "\"lblTotal\">24.90<" })
            Assert.Contains(text, page);
        Assert.DoesNotContain("lblDetoxAmount", page);
    }

    [Fact]
    public void NotesSelectTheDetoxRowAndABrokenOrderStillShowsTheContact()
    {
        // With empty notes, the 19.95 moves to the bill amount and no Detox row appears; with
        // "code 64", it shows in lblDetoxAmount instead.
        string page = Page(Query(Order("")));
        Assert.Contains("\"lblBillAmount\">19.95<", page);
        Assert.Contains("\"lblTotal\">24.90<", page);
        Assert.DoesNotContain("Detox", page);

        page = Page(Query(Order("code 64")));
        Assert.Contains("\"lblDetoxAmount\">19.95<", page);
        Assert.DoesNotContain("lblDetoxTwoAmount", page);

        var ids = Order("");
        // "broken" fails to decrypt, yet the contact from vid still shows and the drop-off cookie
        // is left alone.
        var response = Get($"vid={Enc(ids[0])}&oid=broken&tm=1");
        Assert.Contains("Ann Lee", response.Content.ReadAsStringAsync().Result);
        Assert.DoesNotContain(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("rplp_c_DropOff"));
    }

    [Fact]
    public void FoundOrderExpiresTheDropOffCookie()
    {
        string cookie = Get(Query(Order(""))).Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("rplp_c_DropOff="));
        // Reads the expires attribute of Set-Cookie; a past date means the cookie is being
        // deleted.
        var expires = DateTime.Parse(cookie.Substring(cookie.IndexOf("expires=") + 8).Split(';')[0]);
        Assert.True(expires < DateTime.Now);
    }

    [Fact]
    public void VisitFromVidIsInTheHiddenFieldsAndTrackedOnce()
    {
        long visit = Order("")[0];
        var response = Get($"vid={Enc(visit)}&tm=1");
        string page = response.Content.ReadAsStringAsync().Result;
        // Splitting on '=' and ';' leaves the session value at index 1.
        string session = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("ASP.NET_SessionId=")).Split('=', ';')[1];
        Assert.Contains($"id=\"hVisitID\" name=\"hVisitID\" value=\"{visit}\"", page);
        Assert.Contains($"id=\"hSessionID\" name=\"hSessionID\" value=\"{session}\"", page);
        Assert.Contains("id=\"hPageID\" name=\"hPageID\" value=\"200\"", page);
        // Exactly one row for page 200 must be stored, with the raw query string from vid= through
        // &tm=1.
        Assert.Equal(1, Sql("SELECT COUNT(*) FROM PageVisits WHERE VisitID = @p0 AND PageID = 200 AND QueryString LIKE 'vid=%&tm=1'", visit));
    }

    [Fact]
    public void VisitFallsBackToZeroForABrokenVidAndToTheCookieWithoutVidWhoseContactStaysHidden()
    {
        // A vid that fails to decrypt leaves the visit at 0.
        Assert.Contains("name=\"hVisitID\" value=\"0\"", Page("vid=broken&tm=1"));
        long visit = Order("")[0];
        var response = Get("tm=1", null, $"rplp_c_v_ID={visit}");
        // Keeps "ASP.NET_SessionId=value" to send back. The second request has neither vid nor the
        // visit cookie, so its visit must come from the session.
        string session = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("ASP.NET_SessionId=")).Split(';')[0];
        foreach (string page in new[] { response.Content.ReadAsStringAsync().Result, Page("tm=1", session) })
        {
            Assert.Contains($"name=\"hVisitID\" value=\"{visit}\"", page);
            Assert.DoesNotContain("Ann Lee", page);
        }
    }

    [Fact]
    public void OnlyRequestsFromThisSiteGetThePageOutsideTestMode()
    {
        foreach (var referrer in new[] { null, "http://elsewhere.example/" })
        {
            // Outside test mode, a missing or foreign referrer gets a 302 to "/", while the site's
            // own URL gets a 200.
            var response = Get("oid=x", referrer);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/", response.Headers.Location.OriginalString);
        }
        Assert.Equal(HttpStatusCode.OK, Get("oid=x", Site).StatusCode);
    }

    [Fact]
    public void PartnerPixelCarriesTheOrderAndIsWrittenInTestModeOnlyWithTmPixel()
    {
        // A random PID means the pixel row matches only this test's visit.
        string pid = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Sql("INSERT INTO Pixels VALUES (@p0, 'Thank-You', '<img src=\"/px?o={OrderID}&v={VisitID}&a={AffID}&r={VersionID}\">')", pid);
        var ids = Order("", pid);
        string pixel = $"<img src=\"/px?o={ids[1]}&v={ids[0]}&a=aff7&r=v2\">";
        string query = $"vid={Enc(ids[0])}&oid={Enc(ids[1])}";
        Assert.Contains(pixel, Get(query, Site).Content.ReadAsStringAsync().Result);
        // tm=1 leaves the pixel out, while tm=pixel writes it even in test mode.
        Assert.DoesNotContain("/px?", Page(query + "&tm=1"));
        Assert.Contains(pixel, Page(query + "&tm=pixel"));
    }
}
