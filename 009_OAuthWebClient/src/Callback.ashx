<%@ WebHandler Language="C#" CodeBehind="Callback.ashx.cs" Class="OAuth.WebClient.OAuthVerifier" %>
