/*
 * Static helpers for a web page: they read test mode, send requests that come from another host
 * back to the site root, read and expire cookies, and read or write database rows through Query.
 * Each database helper passes its values by position, so they are bound as @p0, @p1 and onward.
 * Query opens a new connection from the Sales connection string on every call.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Web;
using MySqlConnector;

    // The site's shared helpers that the thank-you page calls: test mode, referrer, cookies and the database.
    public static class Functions
    {
        public static bool IsTestMode(HttpRequest request)
        {
            // Any non-empty tm value turns test mode on, so "tm=1" and "tm=pixel" both count; a tm
            // that is absent or empty leaves it off.
            return !string.IsNullOrEmpty(request.QueryString["tm"]);
        }

        public static void CheckReferrer(HttpRequest request, HttpResponse response)
        {
            // Only the Host is compared, not the scheme or port; a request with no Referer header
            // is also redirected.
            if (request.UrlReferrer == null || request.UrlReferrer.Host != request.Url.Host)
            {
                response.Redirect("~/");
            }
        }

        public static string GetCookieValue(HttpRequest request, string name)
        {
            HttpCookie cookie = request.Cookies[name];
            return cookie == null ? String.Empty : cookie.Value;
        }

        public static void DisableDropOffCookie(HttpResponse response)
        {
            // Sending a cookie with the same name and a past expiry makes the browser delete its
            // copy.
            response.Cookies.Add(new HttpCookie("rplp_c_DropOff") { Expires = DateTime.Now.AddDays(-1) });
        }

        public static void TrackPageVisit(int visitID, int pageID, NameValueCollection queryString)
        {
            Query("INSERT INTO PageVisits (VisitID, PageID, QueryString, VisitDate) VALUES (@p0, @p1, @p2, NOW())", visitID, pageID, queryString.ToString());
        }

        public static DataTable GetOrderInfo(int orderID)
        {
            return Query("SELECT * FROM Orders WHERE OrderID = @p0", orderID);
        }

        public static DataTable GetBillingInfoByVisit(int visitID)
        {
            return Query("SELECT * FROM BillingInfo WHERE VisitID = @p0", visitID);
        }

        public static DataTable GetContactByVisit(int visitID)
        {
            return Query("SELECT * FROM Contacts WHERE VisitID = @p0", visitID);
        }

        public static DataTable GetVisitInfo(int visitID)
        {
            return Query("SELECT * FROM Visits WHERE VisitID = @p0", visitID);
        }

        public static string CallPixelWithOrderID(string pid, string pageName, string versionID, int visitID, string affID, string orderID)
        {
            string pixels = string.Empty;
            // Every matching row is appended in row order, and no match gives an empty string;
            // each placeholder is swapped, so "{OrderID}" becomes orderID, and a null affID simply
            // removes "{AffID}".
            foreach (DataRow row in Query("SELECT Markup FROM Pixels WHERE PID = @p0 AND PageName = @p1", pid, pageName).Rows)
            {
                pixels += row["Markup"].ToString().Replace("{OrderID}", orderID).Replace("{VisitID}", visitID.ToString())
                    .Replace("{AffID}", affID).Replace("{VersionID}", versionID);
            }
            return pixels;
        }

        private static DataTable Query(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Sales"].ConnectionString))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Names follow positions, so values[0] binds @p0, which matches the SQL each
                    // helper writes.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself, so the code never calls Open here.
                new MySqlDataAdapter(command).Fill(table);
                return table;
            }
        }
    }
