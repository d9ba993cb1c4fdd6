<%@ Page language="c#" AutoEventWireup="false" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
  <body>
    <form id="BulkAddOptions" method="post" runat="server">
      <wx:Grid id="grBulkAddUsers" runat="server" />
    </form>
  </body>
</html>
