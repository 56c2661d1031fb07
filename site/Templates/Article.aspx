<%@ Page Language="C#" %>
<html>
<body>
  <h1>Article, desktop only</h1>
  <mobile:TemplateSwitcher runat="server" TemplateType="Mobile" Text="Mobile version" />
</body>
</html>
