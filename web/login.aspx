<%@ Page Language="C#" Inherits="BatchSignInPage" %>
