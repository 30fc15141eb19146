<%@ Page Language="C#" ValidateRequest="false" %>
<!DOCTYPE html>
<html><head><title>Error</title></head>
<body>
<h1>Error</h1>
<p><%: string.IsNullOrEmpty(Request.QueryString["ErrStr"]) ? "An error occurred while processing your request. Please try again later." : Request.QueryString["ErrStr"] %></p>
</body></html>
