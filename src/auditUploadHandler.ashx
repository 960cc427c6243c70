<%@ WebHandler Language="C#" Class="ProjectSum.auditUploadHandler" %>
