<%@ WebHandler Language="C#" Class="ProjectSum.importHandler" %>
