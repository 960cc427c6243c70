<%@ Application Language="C#" Inherits="ProjectSum.Global" %>
