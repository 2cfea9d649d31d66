/*
 * Drives the running server form through the shared "Server" fixture. Tests read controls on the
 * UI thread via server.Ui and server.Feld, connect test clients to the fixture's port, and assert
 * what the title, labels, client list and error list show. The error list keeps entries from
 * earlier tests, so tests that check new errors first record the current row count. The database
 * test swaps in an empty file and reopens server.Datenbank at its end, so later tests again find
 * the normal data.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    /// <summary>
    /// Every class in the "Server" collection gets the same fixture instance, and xUnit runs these
    /// classes one after another rather than in parallel.
    /// </summary>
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
            // The clock label is filled asynchronously, so the test polls until it is non-empty
            // instead of reading it once.
            Server.Warte(() => server.Ui(() => server.Feld<Label>("lblTime").Text) != "");
            // The date label must be a word, a comma and a date in dd.MM.yyyy form.
            Assert.Matches(@"^\w+, \d\d\.\d\d\.\d{4}$", server.Ui(() => server.Feld<Label>("lblDate").Text));
            Assert.Equal(System.Drawing.Color.Yellow, server.Startfarbe);
            // A connection on the displayed port that receives a positive Id shows the server is
            // accepting clients there.
            using (Client c = new Client(server.Port))
                Assert.True(c.Id > 0);
        }

        /// <summary>
        /// Returns the client list row whose first column equals the id, or null when none matches;
        /// Server.Warte polls it to wait for rows to appear or vanish.
        /// </summary>
        ListViewItem Client(string id)
        {
            return server.Ui(() => server.Feld<ListView>("lviClients").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == id));
        }

        [Fact]
        public void Clientliste_bei_Anmeldung_und_Abmeldung_und_Lesefehler_in_der_Fehlerliste()
        {
            server.Bereit();
            // Bernds Arbeitsplatz kommt an, bevor Anna sich anmeldet: jeder Client behält seinen eigenen
            using (Client bernd = new Client(server.Port))
            {
                bernd.Arbeitsplatz(2);
                Client anna = server.Anmelden("anna", "geheim1", 1);
                // "Y" is the accepted reply when the login sends the MD5 of the password.
                Assert.Equal("Y", bernd.Zugang("bernd", ServerFrame.CreateMD5("geheim2")));
                Server.Warte(() => Client(bernd.Id.ToString()) != null);
                ListViewItem a = Client(anna.Id.ToString());
                // Row columns are id, display name, workstation text and address; workstation 1
                // shows as "Einsatzdisposition", Bernd's workstation 2 as "Übersicht".
                Assert.Equal(new[] { anna.Id.ToString(), "Anna Arm", "Einsatzdisposition", "127.0.0.1" }, server.Ui(() => a.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray()));
                Assert.Equal("Übersicht", server.Ui(() => Client(bernd.Id.ToString()).SubItems[2].Text));
                anna.Dispose();
                // Disposing Anna's client closes her connection, so her row must disappear while
                // Bernd's stays.
                Server.Warte(() => Client(anna.Id.ToString()) == null);
                Assert.NotNull(Client(bernd.Id.ToString()));
            }

            // Eine Datei ohne Tabellen: jeder Loader meldet seinen Lesefehler
            string leer = Path.Combine(server.Ordner, "Leer.accdb");
            // A zero-byte file has no tables, so every loader fails while reading it.
            File.WriteAllBytes(leer, new byte[0]);
            // The button is clicked through Starte, Datei supplies the empty file, and Meldung
            // reads the resulting message, which must begin with FEHLER.
            server.Starte(() => server.Klick("btnDATAplanOFD"));
            server.Datei(leer);
            Assert.StartsWith("FEHLER", server.Meldung());
            // Sub-item 2 of an error row holds the code, sub-item 1 the text.
            string[] codes = server.Ui(() => server.Feld<ListView>("lviError").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray());
            Assert.Contains("D0005", codes);
            Assert.Contains("D0040", codes);
            Assert.Contains("Lesefehler in der Einsatzdatenbank - Einsätze konnten nicht geladen werden", server.Ui(() => server.Feld<ListView>("lviError").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
            server.Oeffne(server.Datenbank);
        }

        [Fact]
        public void Rahmen_in_zwei_Teilen_und_fehlerhafter_Befehl_lassen_die_Verbindung_stehen()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // a frame of two blocks whose second block comes later is read whole
                string ereignis = new string('x', 1500);
                // The 1500-character event text makes the frame long; the 110 reply must still
                // carry the whole text at index 11 and the remark at index 12.
                anna.SendeInZweiTeilen("38°2024°6°1°14°20°30°Anna Arm°" + ereignis + "°Bemerkung°");
                Assert.Contains(anna.Warte("110"), r => r[0] == "110" && r[11] == ereignis && r[12] == "Bemerkung");

                // a change of an unknown incident is reported; the other command of the frame is answered
                int eid = Anlegen.Einsatz(anna, "Zelt Fehler");
                // Counting first means only the errors added by this frame are compared below.
                int fehler = server.Ui(() => server.Feld<ListView>("lviError").Items.Count);
                // One send holds a change (12) to incident 987654, which does not exist, and a
                // request (10) for the real incident; the reply must still be 10, and exactly one
                // N0003 error is added.
                anna.Sende("12°987654°Halle°52.6°13.35°°°°°2024°5°6°8°9°10°°True°", "10°" + eid + "°");
                Assert.Equal("10", anna.Frame()[0].Split('°')[0]);
                Assert.Equal(new[] { "N0003" }, server.Ui(() => server.Feld<ListView>("lviError").Items.Cast<ListViewItem>().Skip(fehler).Select(i => i.SubItems[2].Text).ToArray()));
                // A further 35 request answered with 20 shows the connection still works after the
                // error.
                anna.Sende("35°");
                anna.Warte("20");
            }
        }

        [Fact]
        public void Schliessen_bietet_die_Fehlermail_an_und_fragt_bei_verbundenen_Clients()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // An unknown diary entry id adds an error (D0003 in TagebuchTests), so the error
                // list is not empty when the form closes.
                anna.Sende("39°987654°nichts°");
                anna.Frame();
                // Closing is started through Starte; the "DEVELOPMENT" prompt is answered No, then
                // the "ACHTUNG" prompt about connected clients is answered No, and the form stays
                // visible.
                server.Starte(() => server.Frame.Close());
                Assert.StartsWith("DEVELOPMENT", server.Meldung("No"));
                Assert.StartsWith("ACHTUNG", server.Meldung("No"));
                Assert.True(server.Ui(() => server.Frame.Visible));
            }
        }
    }
}
