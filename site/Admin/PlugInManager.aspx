<%@ Page Language="C#" Inherits="EPiServer.PlugIn.PlugInManagerPage" %>
<html>
<body>
  <h1>Plug-in manager</h1>
  <form runat="server"></form>
</body>
</html>
