<%@ WebService Language="C#" Class="ProjectSum.WebService1" %>
