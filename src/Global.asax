<%@ Application Codebehind="Global.asax.cs" Inherits="CommunityBackend.MvcApplication" Language="C#" %>
