using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class StartTests
    {
        Server server;

        public StartTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Start_zeigt_Version_Uhr_und_Status_und_hoert_auf_den_Port()
        {
            Assert.Equal("ObroTia " + DATAobjects.Version + " [SERVER]", server.Ui(() => server.Frame.Text));
            Assert.Equal(server.Port.ToString(), server.Ui(() => server.Feld<Label>("lblPORT").Text));
            Server.Warte(() => server.Ui(() => server.Feld<Label>("lblTime").Text) != "");
            Assert.Matches(@"^\w+, \d\d\.\d\d\.\d{4}$", server.Ui(() => server.Feld<Label>("lblDate").Text));
            Assert.Equal(System.Drawing.Color.Yellow, server.Ui(() => server.Feld<Panel>("panStatus").BackColor));
            using (Client c = new Client(server.Port))
                Assert.True(c.Id > 0);
        }
    }
}
