<%@ Application Codebehind="Global.asax.cs" Inherits="DTweet.MvcApplication" Language="C#" %>
