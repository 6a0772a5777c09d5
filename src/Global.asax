<%@ Application Inherits="aspnetDemo.MvcApplication" %>
