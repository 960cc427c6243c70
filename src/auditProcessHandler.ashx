<%@ WebHandler Language="C#" Class="ProjectSum.auditProcessHandler" %>
