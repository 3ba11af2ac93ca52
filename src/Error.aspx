<%@ Page Language="C#" AutoEventWireup="true" Inherits="DTweet.Error" %>
