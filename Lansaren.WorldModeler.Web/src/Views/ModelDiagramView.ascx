<%@ Control Language="C#" Inherits="Lansaren.WorldModeler.Web.Views.ModelDiagramView" %>
<div class="model-diagram"></div>
