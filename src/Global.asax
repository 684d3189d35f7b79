<%@ Application Language="C#" Inherits="TrackIt.Application.Web.TrackItWeb.TrackItWebMvcApplication" %>
