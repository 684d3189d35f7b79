<%@ Page Language="C#" Inherits="TrackIt.Application.Web.TrackItWeb._Default" %>
