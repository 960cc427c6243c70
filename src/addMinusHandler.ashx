<%@ WebHandler Language="C#" Class="ProjectSum.addMinusHandler" %>
