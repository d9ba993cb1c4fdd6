<%@ Page language="c#" AutoEventWireup="false" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
  <body>
    <form id="SelectAccessRoles" method="post" runat="server">
      <wx:Tree id="trRoleTree" runat="server" />
    </form>
  </body>
</html>
