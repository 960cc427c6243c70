<%@ WebHandler Language="C#" Class="ProjectSum.auditSheet" %>
