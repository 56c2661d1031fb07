<%@ Page Language="C#" Inherits="EPiServer.UI.Edit.EditPanel" %>
<html>
<body>
  <h1>Edit panel: <%= CurrentPage.LinkURL %></h1>
  <form runat="server"></form>
</body>
</html>
