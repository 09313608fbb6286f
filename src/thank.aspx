<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="thank.aspx.cs" Inherits="Thank" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Thank You</title>
</head>
<body>
    <form id="fromThank" runat="server">
        <asp:HiddenField ID="hVisitID" runat="server" />
        <asp:HiddenField ID="hSessionID" runat="server" />
        <asp:HiddenField ID="hPageID" runat="server" />
        <h1>Thank you for your order</h1>
        <table>
            <tr><th>Order ID</th><td id="elOrderID" runat="server"></td></tr>
            <tr><th>Order Date</th><td id="elOrderDate" runat="server"></td></tr>
            <tr><th>Name</th><td><asp:Label ID="lblName" runat="server" /></td></tr>
            <tr><th>Address</th><td><asp:Label ID="lblAddress" runat="server" /></td></tr>
            <tr><th>County</th><td><asp:Label ID="lblCounty" runat="server" /></td></tr>
            <tr><th>City</th><td><asp:Label ID="lblCity" runat="server" /></td></tr>
            <tr><th>Zip</th><td><asp:Label ID="lblZip" runat="server" /></td></tr>
            <tr><th>Email</th><td><asp:Label ID="lblShowEmail" runat="server" /></td></tr>
            <tr><th>Product</th><td><asp:Label ID="lblBillAmount" runat="server" Text="0.00" /></td></tr>
            <tr id="Detox" runat="server" visible="false">
                <th><asp:Label ID="lblDetoxTitle" runat="server" Text="Detox" /></th>
                <td><asp:Label ID="lblDetoxAmount" runat="server" /></td>
            </tr>
            <tr id="DetoxTwo" runat="server" visible="false">
                <th><asp:Label ID="lblDetoxTwoTitle" runat="server" Text="Detox Two" /></th>
                <td><asp:Label ID="lblDetoxTwoAmount" runat="server" /></td>
            </tr>
            <tr><th>Shipping</th><td><asp:Label ID="lblShipAmount" runat="server" Text="0.00" /></td></tr>
            <tr><th>Total</th><td><asp:Label ID="lblTotal" runat="server" /><asp:Label ID="lblDetoxTotal" runat="server" Text="0.00" Visible="false" /></td></tr>
        </table>
        <asp:Literal ID="ltrPixel" runat="server" />
    </form>
</body>
</html>
