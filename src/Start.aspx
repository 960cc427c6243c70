<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProjectSum.Start" %>
