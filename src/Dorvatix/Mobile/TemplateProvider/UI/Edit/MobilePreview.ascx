<%@ Control Language="C#" Inherits="Dorvatix.Mobile.TemplateProvider.Dorvatix.Mobile.TemplateProvider.UI.Edit.MobilePreview" %>
<iframe src="<%= MobileUrl %>" width="320" height="480"></iframe>
