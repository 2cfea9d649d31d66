/*
 * Tests the server's user administration through its form controls and checks the results straight
 * in the user database. Gespeichert reads the stored login name and password for a full name, and
 * Waehle selects a user in the list on the form's thread, which fills the edit fields. The first
 * test creates a user, renames it and then changes its password, checking the stored row and a
 * login after each step. The second test expects the form's messages for an empty field and for
 * unequal passwords, and expects that nothing was stored.
 */
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection share the one Server fixture that the constructor
    /// receives, and they do not run in parallel with each other.
    /// </summary>
    [Collection("Server")]
    public class BenutzerTests
    {
        Server server;

        public BenutzerTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the login name and the stored password of the first row with this full name, or
        /// null when no row matches; the name goes in as a parameter, not as SQL text.
        /// </summary>
        string[] Gespeichert(string vorNachname)
        {
            OleDbConnection verbindung = new OleDbConnection();
            verbindung.ConnectionString = "Data Source=Benutzer.accdb";
            verbindung.Open();
            OleDbCommand befehl = new OleDbCommand();
            befehl.Connection = verbindung;
            befehl.CommandText = "SELECT Benutzername, Passwort FROM Benutzer WHERE VorNachname=@Name";
            befehl.Parameters.Add("@Name", OleDbType.VarChar).Value = vorNachname;
            OleDbDataReader reader = befehl.ExecuteReader();
            string[] zeile = reader.Read() ? new[] { reader[0].ToString(), reader[1].ToString() } : null;
            verbindung.Close();
            return zeile;
        }

        void Waehle(string name)
        {
            server.Ui(() => server.Feld<ListBox>("lbxUSER").SelectedItem = name);
        }

        [Fact]
        public void Benutzer_anlegen_bearbeiten_und_Passwort_aendern()
        {
            server.NeuerBenutzer("Carla Cord", "carla", "start1");
            Assert.Contains("Carla Cord", server.Ui(() => server.Feld<ListBox>("lbxUSER").Items.Cast<object>().ToList()));
            // The password column holds ServerFrame.CreateMD5 of the typed password, not the plain
            // text.
            Assert.Equal(new[] { "carla", ServerFrame.CreateMD5("start1") }, Gespeichert("Carla Cord"));
            using (server.Anmelden("carla", "start1")) { }

            Waehle("Carla Cord");
            Assert.Equal("carla", server.Ui(() => server.Feld<TextBox>("tbxUSERuser").Text));
            // For an existing user the password box stays disabled until the change-password box
            // is checked, as the next step does.
            Assert.False(server.Ui(() => server.Feld<TextBox>("tbxUSERpasswort1").Enabled));
            server.Ui(() =>
            {
                server.Feld<TextBox>("tbxUSERname").Text = "Carla Cordes";
                server.Feld<TextBox>("tbxUSERuser").Text = "cc";
                server.Klick("btnUSERsave");
            });
            // The row is now found under the new full name, with the new login and the hash of the
            // old password.
            Assert.Equal(new[] { "cc", ServerFrame.CreateMD5("start1") }, Gespeichert("Carla Cordes"));

            // Selecting by the new name only works because the list entry was renamed as well.
            Waehle("Carla Cordes");
            server.Ui(() =>
            {
                server.Feld<CheckBox>("chkUSERpasswort").Checked = true;
                server.Feld<TextBox>("tbxUSERpasswort1").Text = "neu2";
                server.Feld<TextBox>("tbxUSERpasswort2").Text = "neu2";
                server.Klick("btnUSERsave");
            });
            Assert.Equal(new[] { "cc", ServerFrame.CreateMD5("neu2") }, Gespeichert("Carla Cordes"));
            using (server.Anmelden("cc", "neu2")) { }
            // the built-in users stay after the list was read again: a wrong password, not an unknown user
            using (Client monitor = new Client(server.Port))
                Assert.Equal("P", monitor.Anmelden(1, "$monitor", ServerFrame.CreateMD5("falsch")));
        }

        [Fact]
        public void Meldungen_bei_leeren_Feldern_und_ungleichen_Passwoertern()
        {
            server.Ui(() =>
            {
                // The "[neuer Benutzer]" entry starts a new user; the login stays empty and only
                // the first password box is filled.
                server.Feld<ListBox>("lbxUSER").SelectedItem = "[neuer Benutzer]";
                server.Feld<TextBox>("tbxUSERname").Text = "Dora Dach";
                server.Feld<TextBox>("tbxUSERuser").Text = "";
                server.Feld<TextBox>("tbxUSERpasswort1").Text = "a";
            });
            // The click is started without waiting because it raises a message, and server.Meldung
            // reads its text.
            server.Starte(() => server.Klick("btnUSERsave"));
            Assert.Equal("Es müssen alle Felder ausgefüllt werden !", server.Meldung());

            server.Ui(() =>
            {
                server.Feld<TextBox>("tbxUSERuser").Text = "dora";
                // The login is filled in now, but the second password differs from the first
                // ("a"), so the save fails on the comparison instead.
                server.Feld<TextBox>("tbxUSERpasswort2").Text = "b";
            });
            server.Starte(() => server.Klick("btnUSERsave"));
            Assert.Equal("Die beiden Passwörter stimmen nicht überein", server.Meldung());
            // Neither save wrote a row.
            Assert.Null(Gespeichert("Dora Dach"));
        }
    }
}
