/*
 * Checks the correction status page's first responses. A plain GET is redirected home and the
 * database file is not served. Opening the page through the site client renders it with view
 * state, event validation and the upload button.
 */
using System.Net;
using Xunit;

namespace Tests
{
    public class OpenPageTests
    {
        [Fact]
        public void GetIsRefusedByTheLicenceAndSentHome()
        {
            using (var site = new SiteClient())
            {
                var response = site.Get("/Correction/Status.aspx?FormType=Form26&QuarterSelected=Quarter2");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Shared/Home.aspx", response.Headers.Location.ToString());
                // ASP.NET does not serve files under App_Data, so the database file must come back
                // 403.
                Assert.Equal(HttpStatusCode.Forbidden, site.Get("/App_Data/tds.db").StatusCode);
            }
        }

        [Fact]
        public void FirstPostbackRendersThePage()
        {
            using (var site = new SiteClient())
            {
                site.Open("Form26", "Quarter2");
                Assert.Equal(HttpStatusCode.OK, site.Response.StatusCode);
                Assert.NotNull(site.Field("__VIEWSTATE"));
                Assert.NotNull(site.Field("__EVENTVALIDATION"));
                Assert.Contains("btnUpload", site.Html);
            }
        }
    }
}
