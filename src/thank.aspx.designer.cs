using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

    public partial class Thank
        {
        protected HiddenField hVisitID;
        protected HiddenField hSessionID;
        protected HiddenField hPageID;
        protected Label lblShowEmail;
        protected HtmlTableCell elOrderID;
        protected HtmlTableCell elOrderDate;
        protected Label lblName;
        protected Label lblAddress;
        protected Label lblCity;
        protected Label lblCounty;
        protected Label lblZip;
        protected Label lblBillAmount;
        protected Label lblDetoxTitle;
        protected Label lblDetoxAmount;
        protected HtmlTableRow Detox;
        protected Label lblDetoxTwoTitle;
        protected Label lblDetoxTwoAmount;
        protected HtmlTableRow DetoxTwo;
        protected Label lblShipAmount;
        protected Label lblTotal;
        protected Label lblDetoxTotal;
        protected HtmlForm fromThank;
        protected Literal ltrPixel;
    }
