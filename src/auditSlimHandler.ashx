<%@ WebHandler Language="C#" Class="ProjectSum.auditSlimHandler" %>
