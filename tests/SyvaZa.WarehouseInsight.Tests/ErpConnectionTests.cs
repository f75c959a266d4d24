using System;
using System.IO;
using Device;
using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The ERP connection over the Business Central protocol (a web service URL without .asmx).
    /// </summary>
    public sealed class ErpConnectionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets an empty device folder of
        /// its own, which Dispose removes again.
        /// </summary>
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        public void Dispose()
        {
            Directory.Delete(_deviceFolder, true);
        }

        [Fact]
        public void BusinessCentralUrlSignsInThroughWhiWithTheCompanyInTheUrl()
        {
            using (var erp = new ErpStandIn())
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                LandingTests.Replies(erp);
                // A reply file for event 80000 with form_id=27, the call the last request must
                // match; its two entries are the menu lines the final screen lists.
                erp.Reply(80000, "form_id", "27", LandingTests.Menu(true, "Receive|receive|18|", "Count|COUNT|7|"));
                string url = erp.UrlBase + "WS/ReplaceWithAPercentEncodedCompanyName/Codeunit/WHI";

                // On Business Central the Windows sign-in (the web service's credentials) comes
                // before the user sign-in.
                string screen = device.Do("type <%config%&lt;ANY&gt;&lt;OPTION key=\"config_id\" value=\"WH1\"/&gt;&lt;OPTION key=\"company\" value=\"CRONUS A/S\"/&gt;"
                    + "&lt;OPTION key=\"webservice\" value=\"" + url + "\"/&gt;&lt;OPTION key=\"login_mode\" value=\"1\"/&gt;&lt;/ANY&gt;>");
                // With an .asmx URL, login_mode 1 opens the plain Sign In page at once, as
                // FirstRunTests shows; here the Windows Sign In page comes first.
                Assert.StartsWith("== Windows Sign In\n", screen);
                device.Do("fill User name = whi");
                Assert.StartsWith("== Sign In\n", device.Do("fill Password = key"));
                device.Do("fill User name = alice");
                Assert.Equal("== Warehouse Insight\n- Receive\n- Count\nalice\nCRONUS A/S", device.Do("fill Password = secret"));

                string[] requests = erp.Requests;
                // The first call, event 5, goes out with empty user fields before any user has
                // signed in; the second, event 10, carries alice and a password value that differs
                // from the one typed.
                Assert.StartsWith("5 default_user_domain= user_name= password= ", requests[0]);
                Assert.StartsWith("10 default_user_domain= user_name=alice password=tfdsfs ", requests[1]);
                Assert.StartsWith("80000 form_id=27 ", requests[requests.Length - 1]);
                Assert.All(requests, r =>
                {
                    Assert.Contains(" webservice=" + url + " company=CRONUS A/S config_id=WH1 loc_code=", r);
                    // The path ends every line. "CRONUS A/S" is written as CRONUS%20A%2FS, with
                    // the space as %20 and the slash as %2F so that it stays one segment. The
                    // webservice parameter keeps the URL as configured.
                    Assert.Matches(" device_culture=en-US ip_address=\\S+ mac_address=\\S+ unique_guid=\\S+ device_id=\\S+ operating_system=android @ /WS/CRONUS%20A%2FS/Codeunit/WHI$", r);
                });
            }
        }
    }
}
