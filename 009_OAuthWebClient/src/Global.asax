<%@ Application Codebehind="Global.asax.cs" Inherits="OAuth.WebClient.Global" Language="C#" %>
