<%@ Page Language="C#" Inherits="Lansaren.WorldModeler.Web.WMAjaxHandler" %>
