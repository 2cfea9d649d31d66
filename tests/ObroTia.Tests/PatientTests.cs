/*
 * Drives patient commands through a logged-in client against the shared server fixture. Each
 * result is checked three ways: in the answer records the client reads, in the static DATAobjects
 * lists, and in rows read back from the incident database. Every test first calls server.Bereit,
 * so that a database is open and both users exist. All answers arrive in order on one TCP stream,
 * so each read depends on the frames caused by earlier commands having been consumed already or
 * skipped by Warte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    /// <summary>
    /// Places the class in the xUnit collection whose fixture is the single Server. Its tests
    /// therefore do not run in parallel with the other classes in that collection, and they share
    /// one open database and the static lists.
    /// </summary>
    [Collection("Server")]
    public class PatientTests
    {
        Server server;

        public PatientTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Patient_neu_im_Einsatz_laden_und_speichern()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                // Every name this test creates carries the suffix s, and the later lookups find
                // this test's objects by that name.
                string s = Anlegen.Kennung();
                int rtw, ktw;
                int eid = Anlegen.EinsatzMitRtwUndKtw(c, s, out rtw, out ktw);

                // Command 17 takes the birth date as year, month, day: 1980°2°3 later reads back
                // as 03.02.1980 in the list record and as 1980, 02, 03 in record 15. The unit ids
                // of the patient are joined by ~.
                c.Sende("17°" + eid + "°Muster" + s + "°Max°1980°2°3°m°Weg 1°12345°Ort°0301°2°7°Sturz°" + rtw + "~" + ktw + "°");
                string[] neu = c.Record("12");
                int pid = int.Parse(neu[1]);
                // Record 12 answers only the sender. Fields 0 and 1 hold the type and the new
                // patient id. The final empty string comes from the closing ° of the record, which
                // Split turns into one more empty field.
                Assert.Equal(new[] { "Muster" + s, "Max", "7", "1", "RTW " + s + "\nKTW " + s, "" }, neu.Skip(2));
                // The list record 101 carries the patient id in field 2 and the name as "Name,
                // Vorname" in field 3.
                Assert.Contains(c.Warte("101"), r => r[2] == neu[1] && r[3] == "Muster" + s + ", Max" && r[4] == "03.02.1980" && r[7] == "1");
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid).patienten);
                Assert.Equal(new[] { "1|Muster" + s + "|m|Sturz" }, Anlegen.ZeilenText(server, "SELECT Status, [Name], Geschlecht, Info FROM Patienten WHERE ID=" + pid));
                // Assert.Equal compares in order, so the link rows are expected in the same rtw,
                // ktw order as sent.
                Assert.Equal(new[] { rtw + "", ktw + "" }, Anlegen.ZeilenText(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid));

                // 56 answers only with the patient list to every client
                c.Sende("56°" + eid + "°Neu" + s + "°Nina°1990°4°5°w°Weg 2°12345°Ort°0302°1°3°Info2°KEM°");
                // Other records in the same frame have other layouts, so only records of type 101
                // are searched for the new name.
                int pid2 = int.Parse(c.Warte("101").Single(r => r[0] == "101" && r[3] == "Neu" + s + ", Nina")[2]);
                Assert.Contains(pid2, DATAobjects.einsatz.Single(e => e.id == eid).patienten);

                c.Sende("18°" + pid + "°" + eid + "°");
                // Record 15 lists the units with " / " between them, where record 12 used a line
                // break.
                Assert.Equal(new[] { "15", neu[1], "Muster" + s, "Max", "1980", "02", "03", "m", "Weg 1", "12345", "Ort", "0301", "2", "7", "Sturz", "RTW " + s + " / KTW " + s, "" }, c.Record("15"));
                c.Sende("18°" + pid2 + "°" + eid + "°");
                // The second patient was sent with KEM in place of unit ids, and field 15 then
                // holds the text for a patient without units.
                Assert.Equal("keine Einsatzmittel zugewiesen", c.Record("15")[15]);
                c.Sende("53°" + pid + "°");
                // Commands 53 and 69 answer with the same short field set, without sex or address,
                // under types 22 and 30.
                Assert.Equal(new[] { "22", neu[1], "Muster" + s, "Max", "1980", "02", "03", "7", "Sturz", "" }, c.Record("22"));
                c.Sende("69°" + pid + "°");
                Assert.Equal(new[] { "30", neu[1], "Muster" + s, "Max", "1980", "02", "03", "7", "Sturz", "" }, c.Record("30"));

                // Command 19 changes the patient. It has no answer of its own, so the update is
                // seen in the list record 101 that follows.
                c.Sende("19°" + pid + "°Muster" + s + "°Moritz°1981°3°4°d°Weg 3°54321°Dorf°0303°3°8°Info3°");
                Assert.Contains(c.Warte("101"), r => r[2] == neu[1] && r[3] == "Muster" + s + ", Moritz" && r[4] == "04.03.1981" && r[5] == "3" && r[6] == "8");
                Patient p = DATAobjects.patient.Single(x => x.id == pid);
                Assert.Equal(new object[] { "Moritz", "d", "Weg 3", "54321", "Dorf", "0303", "Info3", new DateTime(1981, 3, 4) },
                    new object[] { p.vorname, p.geschlecht, p.straße, p.postleitzahl, p.ort, p.telefon, p.info, p.geburtsdatum });
                // Command 19 carries no unit list, so both units linked by command 17 remain.
                Assert.Equal(2, p.einsatzmittel.Count);
                // The expected birth date is DateTime's default string form, which depends on the
                // current culture.
                Assert.Equal(new[] { "Moritz|" + new DateTime(1981, 3, 4) + "|d|Weg 3|54321|Dorf|0303|3|8|Info3" },
                    Anlegen.ZeilenText(server, "SELECT Vorname, Geburtsdatum, Geschlecht, Straße, Postleitzahl, Ort, Telefon, Einstufung, Schlüssel, Info FROM Patienten WHERE ID=" + pid));
            }
        }

        /// <summary>
        /// Removes the database file while the server runs and checks the failed save of command
        /// 19. The error must appear in lviError, and OleDBmutex must afterwards be free for
        /// another thread.
        /// </summary>
        [Fact]
        public void Patient_speichern_ohne_Datenbankdatei_meldet_den_Fehler_und_gibt_die_Datenbank_frei()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int pid = Anlegen.Patient(c, Anlegen.Einsatz(c, "Bühne " + s), "Muster" + s, "KEM");
                string pfad = server.Ui(() => server.Feld<TextBox>("tbxDATAplan").Text);
                // Only errors added after this count are looked at, because the shared server
                // keeps the entries of earlier tests.
                int fehler = server.Ui(() => server.Feld<ListView>("lviError").Items.Count);
                File.Move(pfad, pfad + ".weg");
                try
                {
                    c.Sende("19°" + pid + "°Muster" + s + "°Moritz°1981°3°4°d°Weg 3°54321°Dorf°0303°3°8°Info3°");
                    // The server still sends a 101 frame after the failed save. If no frame came,
                    // the stream's ten-second read timeout would end the wait with an exception.
                    c.Warte("101");
                }
                finally
                {
                    // The file is put back even if the wait fails, because later tests on the same
                    // server use this database.
                    File.Move(pfad + ".weg", pfad);
                }
                Assert.Contains("D0045", server.Ui(() => server.Feld<ListView>("lviError").Items.Cast<ListViewItem>().Skip(fehler).Select(i => i.SubItems[2].Text).ToArray()));
                Mutex datenbank = server.Feld<Mutex>("OleDBmutex");
                // WaitOne succeeds within five seconds only if the failing save gave the mutex
                // back. The test then releases it at once so that the server can take it again.
                Assert.True(datenbank.WaitOne(5000));
                datenbank.ReleaseMutex();
            }
        }

        /// <summary>
        /// Checks how commands 28, 55 and 31 change the units a patient has in one incident and
        /// which incidents the patient belongs to. It also checks that a repeated 31 does nothing.
        /// </summary>
        [Fact]
        public void Einsatzmittel_zuweisen_und_bekannten_Patienten_zum_Einsatz_hinzufuegen()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int rtw, ktw;
                int eid = Anlegen.EinsatzMitRtwUndKtw(c, s, out rtw, out ktw);
                int pid = Anlegen.Patient(c, eid, "Muster" + s, rtw.ToString());
                Patient p = DATAobjects.patient.Single(x => x.id == pid);

                // 28 replaces the units of the patient in this incident
                c.Sende("28°" + eid + "°" + pid + "°" + ktw + "°");
                List<string[]> liste = c.Warte("102");
                // In the list record 102, field 13 of the unit now carrying the patient reads
                // "pid~Name, Vorname", and the unit that lost the patient shows KP.
                Assert.Equal(pid + "~Muster" + s + ", Max", liste.Single(r => r[0] == "102" && r[2] == ktw.ToString())[13]);
                Assert.Equal("KP", liste.Single(r => r[0] == "102" && r[2] == rtw.ToString())[13]);
                // Unit links belong to one incident, so only the links with this incident's Eid
                // are compared.
                Assert.Equal(new[] { ktw }, p.einsatzmittel.Where(x => x.Eid == eid).Select(x => x.EMid));
                Assert.Equal(new[] { ktw + "" }, Anlegen.ZeilenText(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid));

                // 55 adds one unit (no answer); 31 adds the patient to a second incident and keeps
                // the units of the first
                c.Sende("55°" + eid + "°" + rtw + "°" + pid + "°");
                // Command 55 sends no answer, so the next frame read here already belongs to
                // creating the second incident.
                int eid2 = Anlegen.Einsatz(c, "Zelt " + s);
                c.Sende("31°" + eid2 + "°" + pid + "°");
                // In the second incident the patient has no units yet, so record 12 shows "keine
                // Zuweisung". The links of the first incident are unaffected.
                Assert.Equal(new[] { "12", pid + "", "Muster" + s, "Max", "7", "1", "keine Zuweisung", "" }, c.Record("12"));
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid2).patienten);
                // Command 55 appends rtw after the existing ktw, and memory and table keep that
                // order.
                Assert.Equal(new[] { ktw, rtw }, p.einsatzmittel.Where(x => x.Eid == eid).Select(x => x.EMid));
                Assert.Equal(new[] { ktw + "", rtw + "" }, Anlegen.ZeilenText(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid));

                // a patient already in the incident is not added again and gets no answer
                c.Sende("31°" + eid2 + "°" + pid + "°", "10°" + eid + "°");
                // Frame is read directly instead of through Warte, so that any answer to the
                // repeated 31 would show up as the first record.
                List<string[]> einsatz = c.Frame().Select(r => r.Split('°')).ToList();
                Assert.Equal("10", einsatz[0][0]);
                // Record 12 of the first incident joins the patient's units with a line break, in
                // the order they were added.
                Assert.Equal("KTW " + s + "\nRTW " + s, einsatz.Single(r => r[0] == "12" && r[1] == pid.ToString())[6]);
                Assert.Equal(1, DATAobjects.einsatz.Single(e => e.id == eid2).patienten.Count(x => x == pid));
            }
        }

        /// <summary>
        /// Follows one patient through a care centre: taken in, discharged, taken in again, joined
        /// by a second patient, then the centre's position is set. Each step is checked in the list
        /// record 104, in memory and in MedicalcenterPatienten.
        /// </summary>
        [Fact]
        public void Versorgung_Patient_aufnehmen_entlassen_wieder_aufnehmen_und_lokalisieren()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                MedicalCenter m = DATAobjects.versorgungSAN.Single(x => x.id == mc);

                List<string[]> frame;
                int pid = Anlegen.PatientInVersorgung(c, mc, "Zelt" + s, out frame);
                // Each patient of the centre fills six fields in the record: id, name, first name,
                // a number, the active flag and -1. The flag is therefore field 4.
                Assert.Equal(new[] { pid + "", "Zelt" + s, "Zora", "1", "True", "-1" }, Anlegen.MCPatienten(frame, mc));
                Assert.Equal(1, DATAobjects.patient.Single(x => x.id == pid).status);
                Assert.Equal(new[] { "1|Zelt" + s }, Anlegen.ZeilenText(server, "SELECT Status, [Name] FROM Patienten WHERE ID=" + pid));
                Assert.Equal(new[] { pid + "|True" }, Anlegen.ZeilenText(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc));
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Das UHS " + s + " [MCid: " + mc + "] hat den Patienten \"Zelt" + s + ", Zora\" [Pid: " + pid + "] aufgenommen");

                c.Sende("34°" + mc + "°" + pid + "°");
                // Command 34 discharges the patient. The row stays and only its aktiv column turns
                // False.
                Assert.Equal("False", Anlegen.MCPatienten(c.Warte("104"), mc)[4]);
                Assert.False(m.patient.Single(x => x.Pid == pid).aktiv);
                Assert.Equal(new[] { pid + "|False" }, Anlegen.ZeilenText(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc));

                // a patient known at the centre is taken in again on the same row, another known
                // patient gets a row of its own
                c.Sende("33°" + mc + "°" + pid + "°");
                Assert.Equal("True", Anlegen.MCPatienten(c.Warte("104"), mc)[4]);
                int eid = Anlegen.Einsatz(c, "Bühne " + s);
                int pid2 = Anlegen.Patient(c, eid, "Muster" + s, "KEM");
                c.Sende("33°" + mc + "°" + pid2 + "°");
                // Two patients give twelve fields: two groups of six, in the order they were taken
                // in.
                Assert.Equal(new[] { pid + "", "Zelt" + s, "Zora", "1", "True", "-1", pid2 + "", "Muster" + s, "Max", "2", "True", "-1" }, Anlegen.MCPatienten(c.Warte("104"), mc));
                Assert.Equal(new[] { pid + "|True", pid2 + "|True" }, Anlegen.ZeilenText(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc));

                c.Sende("73°" + mc + "°52.51°13.41°");
                string[] lage = c.Warte("104").Single(r => r[0] == "104" && r[2] == mc.ToString());
                // After command 73 the list record of the centre holds the coordinates in fields
                // 12 and 13, followed by the closing empty field.
                Assert.Equal(new[] { "52.51", "13.41", "" }, lage.Skip(12));
                Assert.Equal(new[] { 52.51, 13.41 }, new[] { m.xPos, m.yPos });
                Assert.Equal(new[] { "52.51|13.41" }, Anlegen.ZeilenText(server, "SELECT xPos, yPos FROM Medicalcenter WHERE ID=" + mc));
            }
        }

        /// <summary>
        /// Checks when status 8 of a unit moves its patients to a care centre. Status 8 is refused
        /// without a target and with a target but no patient, and it causes no handover with a
        /// free-text target. With the centre as target and a patient on board, the patient is
        /// handed over and keeps the incident.
        /// </summary>
        [Fact]
        public void Status_8_am_MedicalCenter_uebergibt_die_Patienten_des_Einsatzmittels()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                int rtw, ktw;
                int eid = Anlegen.EinsatzMitRtwUndKtw(c, s, out rtw, out ktw);
                MedicalCenter m = DATAobjects.versorgungSAN.Single(x => x.id == mc);
                Einsatzmittel einsatzmittel = DATAobjects.einsatzmittelSAN.Single(x => x.id == rtw);

                // without a target the status is refused (24), with a target but no patient too (25)
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°40°0°");
                // Record 24 echoes the request with zero-padded date parts (5 becomes 05, 0
                // becomes 00) and the refused status 8.
                Assert.Equal(new[] { "24", eid + "", rtw + "", "2024", "05", "06", "14", "40", "00", "8", "" }, c.Record("24"));
                // Command 16 sets the centre as target of rtw and sends no answer that is read
                // here.
                c.Sende("16°" + eid + "°" + rtw + "°0°" + mc + "°");
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°41°0°");
                Assert.Equal("25", c.Record("25")[0]);
                // The refused status leaves the unit at 3.
                Assert.Equal(3, einsatzmittel.status);
                Assert.Empty(m.patient);

                // a unit with a patient and a free-text target reaches it: no handover
                int pidText = Anlegen.Patient(c, eid, "Frei" + s, ktw.ToString());
                // The target here is the free text Klinikum instead of a centre id. Status 8 is
                // accepted, but the frame with record 27 carries no list record 104.
                c.Sende("16°" + eid + "°" + ktw + "°2°Klinikum°");
                c.Sende("15°" + eid + "°" + ktw + "°8°2024°5°6°14°42°0°");
                Assert.DoesNotContain(c.Warte("27"), r => r[0] == "104");
                Assert.Equal(8, DATAobjects.einsatzmittelSAN.Single(x => x.id == ktw).status);

                // status 8 at the medical centre: the unit's patient is handed over
                int pid = Anlegen.Patient(c, eid, "Muster" + s, rtw.ToString());
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°45°0°");
                List<string[]> frame = c.Warte("27");
                // The frame answering the status change already holds the centre's patient list,
                // with the handed-over patient active.
                Assert.Equal(new[] { pid + "", "Muster" + s, "Max", "2", "True", "-1" }, Anlegen.MCPatienten(frame, mc));
                // Field 3 of the unit's list record 102 holds its status, now 8.
                Assert.Equal("8", frame.Single(r => r[0] == "102" && r[2] == rtw.ToString())[3]);
                Assert.True(m.patient.Single(x => x.Pid == pid).aktiv);
                Assert.Equal(new[] { pid + "|True" }, Anlegen.ZeilenText(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc));
                Patient p = DATAobjects.patient.Single(x => x.id == pid);
                Assert.Equal(1, p.status);
                // A handover writes nothing into the patient's historie, and the patient stays in
                // the incident.
                Assert.Empty(p.historie);
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid).patienten);
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Das UHS " + s + " [MCid: " + mc + "] hat den Patienten \"Muster" + s + ", Max\" [Pid: " + pid + "] aus einem Einsatz [Eid: " + eid + "] übernommen.");
                Assert.DoesNotContain(m.patient, x => x.Pid == pidText);

                // after a discharge the same patient comes again with status 8 in the unit's
                // current incident (30): taken in again on its row
                c.Sende("34°" + mc + "°" + pid + "°");
                c.Warte("104");
                // Command 30 names only the unit, so the incident is the unit's current one. The
                // discharged patient is taken in again on its existing row, as the single row in
                // the table shows.
                c.Sende("30°" + rtw + "°8°2024°5°6°14°50°0°");
                Assert.Equal("True", Anlegen.MCPatienten(c.Warte("27"), mc)[4]);
                Assert.Equal(new[] { pid + "|True" }, Anlegen.ZeilenText(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc));
            }
        }
    }
}
