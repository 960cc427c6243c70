<%@ WebHandler Language="C#" Class="ProjectSum.BianZhiNewHandler" %>
