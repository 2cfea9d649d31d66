/*
 * Tests how the server form opens incident databases. A new database's event data is loaded into
 * DATAobjects and its path and name are written to settings.ini. A database whose Info version was
 * overwritten is refused and leaves the path box empty. A freshly built ServerFrame lists the
 * recent databases newest first, and a double click on an entry opens it. Each test ends by
 * reopening server.Datenbank so that later tests of the shared fixture start from that database.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melrator.IO;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class DatenbankTests
    {
        Server server;

        public DatenbankTests(Server server)
        {
            this.server = server;
        }

        string Status()
        {
            return server.Ui(() => server.Feld<Label>("lblStatus").Text);
        }

        [Fact]
        public void Neue_Datenbank_oeffnen_und_in_settings_ini_merken()
        {
            server.Bereit();
            string pfad = server.NeueDatenbank(Path.Combine(server.Ordner, "Neu.accdb"), "Sommerfest");
            server.Oeffne(pfad);

            Assert.Equal(Color.Green, server.Ui(() => server.Feld<Panel>("panStatus").BackColor));
            // After loading, the version read from the database equals the program's own; the next
            // test makes them differ.
            Assert.Equal(DATAobjects.Version, DATAobjects.VersionDB);
            Assert.Equal("Sommerfest", DATAobjects.VVeranstaltung);
            Assert.Equal("Messehalle 3", DATAobjects.VObjekt);
            Assert.Equal("Musterstadt", DATAobjects.VOrt);
            Assert.Equal(52.5, DATAobjects.VLocation.Lat);
            Assert.Equal(13.25, DATAobjects.VLocation.Lng);
            Assert.Equal("Verein e.V.", DATAobjects.VVeranstalter);
            Assert.Equal("0301234", DATAobjects.VTelefonVeranstalter);
            Assert.Empty(DATAobjects.einsatz);

            // The entries are taken from every section whose name starts with "Database".
            INIelement[] eintrag = new INIreader(Path.Combine(server.Ordner, "settings.ini")).Items.Where(i => i.section.StartsWith("Database")).ToArray();
            Assert.Contains(eintrag, i => i.definition == "path" && i.value == pfad);
            Assert.Contains(eintrag, i => i.definition == "name" && i.value == "Sommerfest");
            server.Oeffne(server.Datenbank);
        }

        [Fact]
        public void Andere_Datenbankversion_wird_abgewiesen()
        {
            server.Bereit();
            string pfad = server.NeueDatenbank(Path.Combine(server.Ordner, "Alt.accdb"), "Altfest");
            OleDbConnection verbindung = new OleDbConnection();
            verbindung.ConnectionString = "Data Source=" + pfad;
            verbindung.Open();
            OleDbCommand befehl = new OleDbCommand();
            befehl.Connection = verbindung;
            // Overwrites the stored version with 1.0.0 before the server ever opens the file.
            befehl.CommandText = "UPDATE Info SET Version=@Version";
            befehl.Parameters.Add("@Version", OleDbType.VarChar).Value = "1.0.0";
            befehl.ExecuteNonQuery();
            verbindung.Close();

            // The click is started without waiting; server.Datei then gives the path to the file
            // dialog it opens.
            server.Starte(() => server.Klick("btnDATAplanOFD"));
            server.Datei(pfad);
            Assert.StartsWith("FEHLER\n\nDie Datenbank konnte nicht geladen werden", server.Meldung());
            // After the refusal the path box is still empty.
            Assert.Equal("", server.Ui(() => server.Feld<TextBox>("tbxDATAplan").Text));
            server.Oeffne(server.Datenbank);
        }

        [Fact]
        public void Letzte_Datenbanken_nach_Neustart_neueste_zuerst_und_per_Doppelklick()
        {
            server.Bereit();
            string zweite = server.NeueDatenbank(Path.Combine(server.Ordner, "Zweite.accdb"), "Herbstfest");
            server.Oeffne(zweite);
            // settings.ini hält die Zeit auf die Sekunde
            System.Threading.Thread.Sleep(1100);
            // Reopening the standard database after the pause gives it the later time, so it must
            // come first in the list.
            server.Oeffne(server.Datenbank);

            // Ein Neustart liest settings.ini im Konstruktor
            ServerFrame neu = server.Ui(() => new ServerFrame());
            // The static Feld overload reads a control of the new form, not of the fixture's form.
            ListView lvi = Server.Feld<ListView>(neu, "lviDBs");
            // SubItems[2] holds the path and SubItems[1] the event name; "Stadtfest" is the name
            // in the fixture's standard database.
            Assert.Equal(server.Datenbank, server.Ui(() => lvi.Items[0].SubItems[2].Text));
            Assert.Equal("Stadtfest", server.Ui(() => lvi.Items[0].SubItems[1].Text));
            Assert.Equal(zweite, server.Ui(() => lvi.Items[1].SubItems[2].Text));

            server.Ui(() =>
            {
                // Reading Handle creates the list's window, so the selection takes effect on a
                // form that is never shown.
                IntPtr handle = lvi.Handle;
                lvi.Items[1].Selected = true;
                // OnDoubleClick is protected, so reflection raises the DoubleClick event as a user
                // would.
                typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lvi, new object[] { EventArgs.Empty });
            });
            Assert.Equal("Herbstfest", DATAobjects.VVeranstaltung);
            Assert.Equal("AKTIV", server.Ui(() => Server.Feld<Label>(neu, "lblStatus").Text));
            // The extra form is disposed and the standard database is opened again for the tests
            // that follow.
            server.Ui(() => neu.Dispose());
            server.Oeffne(server.Datenbank);
        }
    }
}
