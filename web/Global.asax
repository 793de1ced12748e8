<%@ Application Language="C#" %>
<script runat="server">
    void Session_Start(object sender, EventArgs e)
    {
        // Sign-in is not rebuilt: the stand-in signs the session in as the configured user.
        SignInStandIn.SignIn(Session);
    }
</script>
