<%@ Page Language="C#" %>
<html>
<body>
  <h1>Desktop start page</h1>
  <mobile:TemplateSwitcher runat="server" TemplateType="Mobile" Text="Mobile version" />
</body>
</html>
