<%@ Page Language="C#" Inherits="IXRINO.WebServices.Server.Sample.IXRINOTestPage" %>
<script runat="server">
    // A message's JSON reply is the whole response: under Mono, Response.End() does not always stop the page.
    protected override void Render(HtmlTextWriter writer)
    {
        if (string.IsNullOrEmpty(Request.Params["IXRINOAjaxMessage"]))
            base.Render(writer);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>IXRINO services test page</title></head>
<body>
    <h1>IXRINO services test page</h1>
    <p>Post IXRINOAjaxMessage (login, getPanelHTML, rate) to this page.</p>
</body>
</html>
