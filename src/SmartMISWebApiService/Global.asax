<%@ Application Codebehind="Global.asax.cs" Inherits="SmartMISWebApiService.WebApiApplication" Language="C#" %>
