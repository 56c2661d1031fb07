<%@ Page Language="C#" %>
<html>
<body>
  <h1>Mobile page</h1>
  <mobile:TemplateSwitcher runat="server" TemplateType="Desktop" Text="Desktop version" />
</body>
</html>
