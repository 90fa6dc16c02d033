<%@ Application Inherits="Azure.Online.Web.MvcApplication" Language="C#" %>
