<%@ Application Language="C#" Inherits="Lansaren.WorldModeler.Web.Global" %>
