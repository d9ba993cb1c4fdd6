<%@ Page language="c#" Codebehind="ManagerTree.aspx.cs" AutoEventWireup="false" Inherits="Welririx.Admin.SingleSignOnManager.ManagerTree" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
  <body>
    <form id="ManagerTree" method="post" runat="server">
      <wx:NavigationBar id="nvManagerTree" runat="server" />
      <wx:GroupBox id="LeftGroup" runat="server">
        <wx:Tree id="trDomainsGroupsUsers" runat="server" />
        <wx:MenuCommand id="mcGroupAdd" runat="server" />
      </wx:GroupBox>
      <wx:Splitter id="Splitter1" runat="server" />
      <wx:GroupBox id="RightGroup" runat="server">
        <wx:UserControlContainer id="uccUsers" runat="server" />
        <wx:Button id="btAction" runat="server" />
      </wx:GroupBox>
    </form>
  </body>
</html>
