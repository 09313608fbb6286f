/*
 * Renders the post-purchase confirmation page on its first request. It works out the visit ID from
 * the session, then an encrypted vid query value, then a cookie, and records the page visit. It
 * then fills the contact and order labels from an encrypted oid and writes a tracking pixel. The
 * visit ID is kept in step across Session, ViewState and the hVisitID hidden field, and every
 * later lookup reads it from ViewState, so the visit resolution must run first. Order and contact
 * rendering sits inside a try block whose catch discards exceptions, so the pixel section still
 * runs if that rendering stops partway.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.VisualBasic;

    public partial class Thank : System.Web.UI.Page, IRequiresSessionState
        {
        /// <summary>
        /// Page identifier written to hPageID and passed to Functions.TrackPageVisit for this page.
        /// </summary>
        public int iPageID = 200;
        protected void Page_Load(object sender, EventArgs e)
        {
            // All work happens on the first request only; a postback leaves labels and hidden
            // fields to be restored from view state.
            if (!(Page.IsPostBack))
            {
                // The referrer check is skipped whenever Functions.IsTestMode reports test mode.
                if (!Functions.IsTestMode(Request))
                {
                    Functions.CheckReferrer(Request, Response);
                }

                ViewState["SessionID"] = Session.SessionID;
                hSessionID.Value = ViewState["SessionID"].ToString();
                // A visit ID already in the session wins; the query string and the cookie are
                // consulted only when it is missing.
                if (Session["VisitID"] != null)
                {
                    ViewState["VisitID"] = Session["VisitID"];
                    hVisitID.Value = Session["VisitID"].ToString();
                }
                else
                {
                    string sid = "";
                    string ssid = "";

                    if (Request.QueryString["vid"] != null && Request.QueryString["vid"].Length > 0)
                    {
                        sid = Request.QueryString["vid"];
                    }

                    // vid is decrypted with the same fixed key used for oid and eoid below; a
                    // result that IsNumeric rejects sets the visit to 0 rather than leaving it
                    // unset.
                    if (sid.Length > 0)
                    {
                        Encryption64 oEncryption64 = new Encryption64();
                        ssid = oEncryption64.Decrypt(sid, "#!$z73@*");

                        if (Information.IsNumeric(ssid))
                        {
                            Session["VisitID"] = ssid;
                            ViewState["VisitID"] = ssid;
                            hVisitID.Value = ssid;
                        }
                        else
                        {
                            Session["VisitID"] = 0;
                            ViewState["VisitID"] = 0;
                            hVisitID.Value = "0";
                        }
                    }

                    // When vid was absent, ViewState["VisitID"] is still null here and
                    // Convert.ToInt32(null) gives 0, so the cookie fallback runs both for a
                    // missing vid and a rejected one.
                    if (Convert.ToInt32(ViewState["VisitID"]) == 0)
                    {
                        string currVisitID = Functions.GetCookieValue(Request, "rplp_c_v_ID");
                        // The cookie text must parse as an int: "1234" is taken as the visit,
                        // while "12a" or an empty value becomes 0.
                        if (!int.TryParse(currVisitID, out _))
                        {
                            Session["VisitID"] = 0;
                            ViewState["VisitID"] = 0;
                            hVisitID.Value = "0";
                        }
                        else
                        {
                            Session["VisitID"] = currVisitID;
                            // CookieVisitID records that the visit came from the cookie; the
                            // contact block below compares the current visit against it.
                            Session["CookieVisitID"] = currVisitID;
                            ViewState["VisitID"] = currVisitID;
                            hVisitID.Value = currVisitID;
                        }
                    }
                }

                hPageID.Value = iPageID.ToString();
                // The visit is tracked even when its ID resolved to 0.
                Functions.TrackPageVisit(Convert.ToInt32(ViewState["VisitID"]), iPageID, Request.QueryString);

                string msID = "";
                if (Request.QueryString["msid"] != null)
                {
                    msID = Request.QueryString["msid"];
                }

                try
                {

                    // Starts at 0 and is replaced by the decrypted oid text; that text is passed
                    // to the pixel later even when it is not numeric.
                    ViewState["iOrderID"] = 0;

                    string oid = "";
                    if (Request.QueryString["oid"] != null && Request.QueryString["oid"].Length > 0)
                    {
                        oid = Request.QueryString["oid"];
                    }

                    if (oid.Length > 0)
                    {
                        Encryption64 oEncryption64 = new Encryption64();
                        ViewState["iOrderID"] = oEncryption64.Decrypt(oid, "#!$z73@*");

                        // Only a numeric decrypted ID is used for the order lookup, and the
                        // drop-off cookie is disabled only when that order exists.
                        if (Information.IsNumeric(ViewState["iOrderID"]))
                        {
                            DataTable dtOrders = Functions.GetOrderInfo(Convert.ToInt32(ViewState["iOrderID"]));

                            if (dtOrders.Rows.Count > 0)
                            {
                                DataTable dtBillingInfo = Functions.GetBillingInfoByVisit(Convert.ToInt32(ViewState["VisitID"]));

                                if (dtBillingInfo.Rows.Count > 0)
                                {
                                    EncryptionRC4 oEncryptionRC4 = new EncryptionRC4();
                                    string sOrderLogID = oEncryptionRC4.Decrypt(dtBillingInfo.Rows[0]["UserIDKey"].ToString(), oEncryptionRC4.EncKey);
                                }

                                Functions.DisableDropOffCookie(Response);
                            }
                        }
                    }

                    // The external order ID is only displayed, never looked up; it stays 0 when
                    // eoid is absent.
                    ViewState["extOrderID"] = 0;
                    string sSaleid = string.Empty;
                    if (Request.QueryString["eoid"] != null && !string.IsNullOrEmpty(Request.QueryString["eoid"]))
                    {
                        sSaleid = Request.QueryString["eoid"];

                        Encryption64 oEncryption64 = new Encryption64();
                        ViewState["extOrderID"] = oEncryption64.Decrypt(sSaleid, "#!$z73@*");
                    }

                    DataTable oContact = Functions.GetContactByVisit(Convert.ToInt32(ViewState["VisitID"]));

                    if (oContact.Rows.Count > 0)
                    {
                        // The plain cookie proves no ownership of its visit, so that visit's contact is not shown.
                        if (ViewState["VisitID"].ToString() != Convert.ToString(Session["CookieVisitID"]))
                        {
                            // Label.Text is rendered without encoding, so each database value is
                            // HTML-encoded before display.
                            lblName.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["Fname"].ToString() + " " + oContact.Rows[0]["Lname"].ToString());
                            lblAddress.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["Address1"].ToString());
                            lblCounty.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["County"].ToString());
                            lblCity.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["City"].ToString());
                            lblZip.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["Zip"].ToString());
                            lblShowEmail.Text = HttpUtility.HtmlEncode(oContact.Rows[0]["Email"].ToString());
                        }

                        // oid is decrypted again here, apart from the earlier pass; a non-numeric
                        // result makes Convert.ToInt32 throw, which the catch below absorbs,
                        // leaving the order fields blank.
                        if (Request.QueryString["oid"] != null)
                        {
                            Encryption64 oEncryption64 = new Encryption64();
                            string strOrderID = oEncryption64.Decrypt(Request.QueryString["oid"], "#!$z73@*");

                            if (!string.IsNullOrEmpty(strOrderID))
                            {
                                DataTable oOrders = Functions.GetOrderInfo(Convert.ToInt32(strOrderID));

                                if (oOrders.Rows.Count > 0)
                                {
                                    elOrderID.InnerHtml = HttpUtility.HtmlEncode(ViewState["extOrderID"].ToString());
                                    // The date is shown in the short date form of the server's
                                    // current culture.
                                    elOrderDate.InnerHtml = Convert.ToDateTime(oOrders.Rows[0]["ExecuteTime"]).ToShortDateString();
                                    // The product amount goes to exactly one place: lblBillAmount
                                    // when Notes is empty and the amount is positive, or
                                    // lblDetoxTotal when Notes has text.
                                    if ((Convert.ToSingle(oOrders.Rows[0]["TotalProductBilledAmount"]) > 0) && (string.IsNullOrEmpty(oOrders.Rows[0]["Notes"].ToString())))
                                        {
                                        lblBillAmount.Text = oOrders.Rows[0]["TotalProductBilledAmount"].ToString();
                                    }
                                    if (Convert.ToSingle(oOrders.Rows[0]["TotalShippingBilledAmount"]) > 0)
                                    {
                                        lblShipAmount.Text = oOrders.Rows[0]["TotalShippingBilledAmount"].ToString();
                                    }
                                    if (!string.IsNullOrEmpty(oOrders.Rows[0]["Notes"].ToString()))
                                    {
                                        lblDetoxTotal.Text = oOrders.Rows[0]["TotalProductBilledAmount"].ToString();
                                        // Both titles are hidden for msid 2 before the checks
                                        // below, so the matching title is still turned back on.
                                        if(msID == "2")
                                        {
                                            lblDetoxTitle.Visible = false;
                                            lblDetoxTwoTitle.Visible = false;
                                        }
                                        // "64" is tested before "3", so a note such as "364" shows
                                        // the Detox row rather than DetoxTwo, and a note with
                                        // neither shows no row.
                                        if (oOrders.Rows[0]["Notes"].ToString().ToLower().Contains("64"))
                                        {
                                            Detox.Visible = true;
                                            lblDetoxTitle.Visible = true;
                                            lblDetoxAmount.Text = oOrders.Rows[0]["TotalProductBilledAmount"].ToString();
                                        }
                                        else if (oOrders.Rows[0]["Notes"].ToString().ToLower().Contains("3"))
                                        {
                                            DetoxTwo.Visible = true;
                                            lblDetoxTwoTitle.Visible = true;
                                            lblDetoxTwoAmount.Text = oOrders.Rows[0]["TotalProductBilledAmount"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        Detox.Visible = false;
                                        DetoxTwo.Visible = false;
                                    }
                                    // Sums whatever text the three labels hold, whether set above
                                    // or by the markup, and formats it with two decimals, e.g.
                                    // 49.95 + 4.95 + 0 gives "54.90". If any text fails to parse,
                                    // the catch below takes over and lblTotal keeps its prior
                                    // text.
                                    lblTotal.Text = (decimal.Parse(lblBillAmount.Text) + decimal.Parse(lblShipAmount.Text) + decimal.Parse(lblDetoxTotal.Text)).ToString("F");
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                }

                //Getting data for pixel

                if (ViewState["VisitID"].ToString() != "0")
                {
                    // The pixel needs a non-zero visit whose record has a non-empty PID.
                    DataTable oVisits = Functions.GetVisitInfo(Convert.ToInt32(ViewState["VisitID"]));

                    if ((oVisits.Rows.Count > 0) && (!string.IsNullOrEmpty(oVisits.Rows[0]["PID"].ToString())))
                    {
                        // In test mode the pixel is written only when the tm query value is
                        // "pixel", compared case-insensitively; outside test mode it is written
                        // whenever the checks above pass.
                        if (Functions.IsTestMode(Request))
                        {
                            if ((Request.QueryString["tm"].ToLower() == "pixel"))
                            {
                                // The order ID passed is ViewState["iOrderID"] as text, which is
                                // "0" unless a non-empty oid was supplied.
                                string strPixel = Functions.CallPixelWithOrderID(oVisits.Rows[0]["PID"].ToString(), "Thank-You", oVisits.Rows[0]["VersionID"].ToString(), Convert.ToInt32(ViewState["VisitID"]), oVisits.Rows[0]["AffID"].ToString(), ViewState["iOrderID"].ToString());

                                ltrPixel.Text = strPixel;
                            }
                        }
                        else
                        {
                            string strPixel = Functions.CallPixelWithOrderID(oVisits.Rows[0]["PID"].ToString(), "Thank-You", oVisits.Rows[0]["VersionID"].ToString(), Convert.ToInt32(ViewState["VisitID"]), oVisits.Rows[0]["AffID"].ToString(), ViewState["iOrderID"].ToString());

                            ltrPixel.Text = strPixel;
                        }
                    }
                }

            }
        }
    }
