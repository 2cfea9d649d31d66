/*
 * Checks the master-data commands for sections (60/61), care centres (62/63), units (64/65) and
 * staff (66/67). Each test compares the list records a client reads with the objects in the static
 * DATAobjects lists. A section change also has to reach a second logged-in client. Unknown ids
 * must be refused with an error entry and without a new object. In the last test the database is
 * opened again, and it must give back what those commands, an ETB entry and a map marker stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    /// <summary>
    /// Shares the single Server fixture with PatientTests, so these tests also use the database and
    /// static lists left by earlier tests.
    /// </summary>
    [Collection("Server")]
    public class StammdatenTests
    {
        Server server;

        public StammdatenTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Einsatzabschnitt_neu_und_aendern()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            using (Client bernd = server.Anmelden("bernd", "geheim2"))
            {
                // The fields of command 60 are name, radio call, four channels, two numeric fields
                // and two phone numbers. The answer record shows them from field 3 on in the same
                // order.
                anna.Sende("60°Abschnitt Bühne°Florian Bühne°K1°K2°K3°K4°7°8°0301°0302°");
                string[] neu = Anlegen.Liste(anna, "111").Single(r => r[3] == "Abschnitt Bühne");
                Assert.Equal(new[] { "Florian Bühne", "K1", "K2", "K3", "K4", "7", "8", "0301", "0302", "" }, neu.Skip(4));
                // Bernd sent nothing, yet he also receives the new section in a 111 record.
                Assert.Contains(Anlegen.Liste(bernd, "111"), r => r[2] == neu[2] && r[3] == "Abschnitt Bühne");

                // Command 61 carries the section id first and then the fields in the order of
                // command 60.
                anna.Sende("61°" + neu[2] + "°Abschnitt Süd°Florian Süd°S1°S2°S3°S4°9°10°0401°0402°");
                string[] geaendert = Anlegen.Liste(anna, "111").Single(r => r[2] == neu[2]);
                Assert.Equal(new[] { "Abschnitt Süd", "Florian Süd", "S1", "S2", "S3", "S4", "9", "10", "0401", "0402", "" }, geaendert.Skip(3));
                Einsatzabschnitt ea = DATAobjects.einsatzabschnittSAN.Single(x => x.id == int.Parse(neu[2]));
                // The two numeric fields are stored as integers, as leiter and stvleiter.
                Assert.Equal(new object[] { "Abschnitt Süd", "Florian Süd", "S4", 9, 10, "0402" }, new object[] { ea.name, ea.funkruf, ea.funkkanal4, ea.leiter, ea.stvleiter, ea.telefon2 });
            }
        }

        [Fact]
        public void Versorgung_neu_und_aendern()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // The last field of 62 (5) is the section. The list record puts it in field 4,
                // ahead of the two channels, and appends KP, 0 and 0, which were not sent.
                anna.Sende("62°UHS Eingang°V1°V2°2°4°6°3°5°");
                string[] neu = Anlegen.Liste(anna, "104").Single(r => r[3] == "UHS Eingang");
                Assert.Equal(new[] { "5", "V1", "V2", "2", "4", "6", "3", "KP", "0", "0", "" }, neu.Skip(4));

                // Command 63 has one field fewer than 62 and no section, so field 4 stays 5 after
                // the change.
                anna.Sende("63°" + neu[2] + "°UHS Ausgang°W1°W2°1°3°8°2°");
                string[] geaendert = Anlegen.Liste(anna, "104").Single(r => r[2] == neu[2]);
                Assert.Equal(new[] { "UHS Ausgang", "5", "W1", "W2", "1", "3", "8", "2", "KP" }, geaendert.Skip(3).Take(9));
                MedicalCenter mc = DATAobjects.versorgungSAN.Single(x => x.id == int.Parse(neu[2]));
                // The four numbers after the channels become PLÄTZErot, PLÄTZEgelb, PLÄTZEgrün and
                // qualifikation.
                Assert.Equal(new object[] { "UHS Ausgang", 5, "W2", 1, 3, 8, 2 }, new object[] { mc.name, mc.abschnitt, mc.funkkanal2, mc.PLÄTZErot, mc.PLÄTZEgelb, mc.PLÄTZEgrün, mc.qualifikation });
            }
        }

        [Fact]
        public void Einsatzmittel_neu_und_aendern()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // The last two fields of 64 are qualification 3 and section 4. The record shows
                // the section at field 12 and the qualification at field 16. Field 3 starts at 2,
                // the field that shows 8 after a status change in PatientTests.
                anna.Sende("64°Rotkreuz 83-1°True°RTW°E1°E2°4711°6201°M9°3°4°");
                string[] neu = Anlegen.Liste(anna, "102").Single(r => r[4] == "Rotkreuz 83-1");
                Assert.Equal(new[] { "2", "Rotkreuz 83-1", "True", "RTW", "E1", "E2", "4711", "6201", "M9", "4", "KP", "0", "0", "3", "True", "" }, neu.Skip(3));
                Einsatzmittel em = DATAobjects.einsatzmittelSAN.Single(x => x.id == int.Parse(neu[2]));
                // A new unit belongs to no incident, which aktEinsatz marks with -1.
                Assert.Equal(-1, em.aktEinsatz);
                // the first status entry in memory is the one written to the table
                Assert.Equal(Anlegen.Zeilen(server, "SELECT Eid, Status FROM EinsatzmittelStatus WHERE EMid=" + em.id).Single(), new object[] { em.statuslist.Single().Eid, em.statuslist.Single().Status });

                // Command 65 has no section field, so the section stays 4 while qualification 1
                // replaces 3.
                anna.Sende("65°" + neu[2] + "°Rotkreuz 83-2°False°KTW°F1°F2°4712°6202°M8°1°");
                string[] geaendert = Anlegen.Liste(anna, "102").Single(r => r[2] == neu[2]);
                Assert.Equal(new[] { "2", "Rotkreuz 83-2", "False", "KTW", "F1", "F2", "4712", "6202", "M8", "4", "KP", "0", "0", "1", "False", "" }, geaendert.Skip(3));
                Assert.Equal(new object[] { "Rotkreuz 83-2", false, "KTW", "6202", 1, 4 }, new object[] { em.funkruf, em.transport, em.typ, em.issi, em.qualifikation, em.abschnitt });
            }
        }

        [Fact]
        public void Einsatzkraft_neu_und_aendern()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // The five numbers after the names map to MEDqualifikation, FÜqualifikation,
                // section, assignment type and assignment id. The record moves the last three
                // forward: 2°1°3°0°12 reads back as 3, 0, 12, 2, 1.
                anna.Sende("66°Schmidt°Eva°2°1°3°0°12°030111°0170222°030333°Notärztin°");
                string[] neu = Anlegen.Liste(anna, "112").Single(r => r[3] == "Schmidt" && r[4] == "Eva");
                Assert.Equal(new[] { "3", "0", "12", "2", "1", "030111", "0170222", "030333", "Notärztin", "" }, neu.Skip(5));

                // Unlike commands 61, 63 and 65, command 67 carries the id of the record it
                // changes as its last field.
                anna.Sende("67°Schmidt-Berg°Eva°3°2°4°1°13°030444°0170555°030666°Leitende Notärztin°" + neu[2] + "°");
                string[] geaendert = Anlegen.Liste(anna, "112").Single(r => r[2] == neu[2]);
                Assert.Equal(new[] { "Schmidt-Berg", "Eva", "4", "1", "13", "3", "2", "030444", "0170555", "030666", "Leitende Notärztin", "" }, geaendert.Skip(3));
                Personal ek = DATAobjects.einsatzkräfteSAN.Single(x => x.id == int.Parse(neu[2]));
                Assert.Equal(new object[] { "Schmidt-Berg", 4, 1, 13, "Leitende Notärztin" }, new object[] { ek.name, ek.einsatzabschnitt, ek.ZuordnungTyp, ek.ZuordnungID, ek.info });
            }
        }

        [Fact]
        public void Aenderung_unbekannter_Stammdaten_meldet_Fehler()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // Only the error entries added after this count are compared.
                int fehler = server.Ui(() => server.Feld<ListView>("lviError").Items.Count);
                // Id 987654 is unknown. Each command is answered with a 29 record, and the two
                // error codes appear in the order of the commands.
                anna.Sende("61°987654°Geister°F°1°2°3°4°0°0°°°");
                anna.Warte("29");
                anna.Sende("67°Niemand°Nie°0°0°0°0°0°°°°°987654°");
                anna.Warte("29");
                Assert.Equal(new[] { "D0033", "D0039" }, server.Ui(() => server.Feld<ListView>("lviError").Items.Cast<ListViewItem>().Skip(fehler).Select(i => i.SubItems[2].Text).ToArray()));
                Assert.DoesNotContain(DATAobjects.einsatzabschnittSAN, x => x.name == "Geister");
                Assert.DoesNotContain(DATAobjects.einsatzkräfteSAN, x => x.name == "Niemand");
            }
        }

        /// <summary>
        /// Creates and changes one object of each kind, an ETB entry and a GIS marker, then opens
        /// the same database file again. The rebuilt lists must hold the stored values, and a newly
        /// logged-in client must receive them in its base data.
        /// </summary>
        [Fact]
        public void Datenbank_wieder_geoeffnet_gibt_zurueck_was_die_Befehle_speicherten()
        {
            server.Bereit();
            string ea, mc, em, ek, etb, gis;
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                anna.Sende("60°Abschnitt West°Florian West°W1°W2°W3°W4°3°4°0501°0502°");
                ea = Anlegen.Liste(anna, "111").Single(r => r[3] == "Abschnitt West")[2];
                anna.Sende("61°" + ea + "°Abschnitt Ost°Florian Ost°O1°O2°O3°O4°5°6°0601°0602°");
                // The answer to the change is read and discarded, so the next read starts after
                // it.
                Anlegen.Liste(anna, "111");
                anna.Sende("62°UHS West°X1°X2°1°2°3°2°" + ea + "°");
                mc = Anlegen.Liste(anna, "104").Single(r => r[3] == "UHS West")[2];
                anna.Sende("63°" + mc + "°UHS Ost°Y1°Y2°4°5°6°3°");
                Anlegen.Liste(anna, "104");
                // The section of the new unit is the section created above, passed as the last
                // field.
                anna.Sende("64°Malteser 1-83°False°KTW°G1°G2°1234°5678°M1°2°" + ea + "°");
                em = Anlegen.Liste(anna, "102").Single(r => r[4] == "Malteser 1-83")[2];
                anna.Sende("65°" + em + "°Malteser 2-83°True°RTW°H1°H2°4321°8765°M2°3°");
                Anlegen.Liste(anna, "102");
                anna.Sende("66°Weber°Tom°1°2°" + ea + "°1°" + em + "°0302°0171°0303°Fahrer°");
                ek = Anlegen.Liste(anna, "112").Single(r => r[3] == "Weber")[2];
                anna.Sende("67°Weber°Tim°2°3°" + ea + "°0°" + mc + "°0304°0172°0305°Praxisanleiter°" + ek + "°");
                Anlegen.Liste(anna, "112");
                // The six numbers are year, month, day, hour, minute and second, and they read
                // back as 2024-06-02 09:15:00.
                anna.Sende("38°2024°6°2°9°15°0°Anna Arm°Schichtwechsel°vorläufig°");
                etb = anna.Warte("110").Single(r => r[0] == "110" && r[11] == "Schichtwechsel")[2];
                // Command 39 replaces the remark vorläufig with erledigt.
                anna.Sende("39°" + etb + "°erledigt°");
                anna.Warte("110");
                anna.Sende("37°52.25°13.75°2°Wasserstelle°Anna Arm°");
                // Record 21 answers the new GIS marker with its id in field 1.
                gis = anna.Record("21")[1];
            }

            // After opening again the lists hold new objects, read from the file.
            GISmarker alt = DATAobjects.GISmarker.Single(x => x.id == int.Parse(gis));
            // Oeffne returns only when the status label reads AKTIV and letzteDB names this path
            // first.
            server.Oeffne(server.Ui(() => server.Feld<TextBox>("tbxDATAplan").Text));
            Assert.DoesNotContain(alt, DATAobjects.GISmarker);

            Einsatzabschnitt a = DATAobjects.einsatzabschnittSAN.Single(x => x.id == int.Parse(ea));
            Assert.Equal(new object[] { "Abschnitt Ost", "Florian Ost", "O1", "O2", "O3", "O4", 5, 6, "0601", "0602" },
                new object[] { a.name, a.funkruf, a.funkkanal1, a.funkkanal2, a.funkkanal3, a.funkkanal4, a.leiter, a.stvleiter, a.telefon1, a.telefon2 });
            MedicalCenter m = DATAobjects.versorgungSAN.Single(x => x.id == int.Parse(mc));
            // The section comes from command 62, because 63 has no section field. The channels and
            // numbers come from 63.
            Assert.Equal(new object[] { "UHS Ost", int.Parse(ea), "Y1", "Y2", 4, 5, 6, 3 },
                new object[] { m.name, m.abschnitt, m.funkkanal1, m.funkkanal2, m.PLÄTZErot, m.PLÄTZEgelb, m.PLÄTZEgrün, m.qualifikation });
            Einsatzmittel e = DATAobjects.einsatzmittelSAN.Single(x => x.id == int.Parse(em));
            // The unit keeps status 2 and aktEinsatz -1 because it was never sent on an incident.
            // Qualification 3 comes from 65.
            Assert.Equal(new object[] { "Malteser 2-83", true, "RTW", "H1", "H2", "4321", "8765", "M2", 3, int.Parse(ea), 2, -1 },
                new object[] { e.funkruf, e.transport, e.typ, e.funkkanal1, e.funkkanal2, e.fms, e.issi, e.melder, e.qualifikation, e.abschnitt, e.status, e.aktEinsatz });
            Personal p = DATAobjects.einsatzkräfteSAN.Single(x => x.id == int.Parse(ek));
            // The assignment id is the care centre, from command 67, which also set assignment
            // type 0.
            Assert.Equal(new object[] { "Weber", "Tim", 2, 3, int.Parse(ea), 0, int.Parse(mc), "0304", "0172", "0305", "Praxisanleiter" },
                new object[] { p.name, p.vorname, p.MEDqualifikation, p.FÜqualifikation, p.einsatzabschnitt, p.ZuordnungTyp, p.ZuordnungID, p.TELprivat, p.TELmobil, p.TELdienst, p.info });
            Einsatztagebuch t = DATAobjects.ETB.Single(x => x.id == int.Parse(etb));
            Assert.Equal(new object[] { new System.DateTime(2024, 6, 2, 9, 15, 0), false, "Schichtwechsel", "erledigt" },
                new object[] { t.zeit, t.autoeintrag, t.ereignis, t.bemerkung });
            GISmarker g1 = DATAobjects.GISmarker.Single(x => x.id == int.Parse(gis));
            Assert.Equal(new object[] { 52.25, 13.75, 2, "Wasserstelle", "Anna Arm" }, new object[] { g1.pos.Lat, g1.pos.Lng, g1.kategorie, g1.text, g1.verfasser });

            using (Client bernd = server.Anmelden("bernd", "geheim2"))
            {
                // Warte returns the first frame that holds a 111 record, and all the following
                // checks expect the other record types in that same frame.
                bernd.Sende("2°");
                List<string[]> grunddaten = bernd.Warte("111");
                // Field 12 of a 111 record is the second phone number, 0602 here.
                Assert.Contains(grunddaten, r => r[0] == "111" && r[2] == ea && r[3] == "Abschnitt Ost" && r[12] == "0602");
                Assert.Contains(grunddaten, r => r[0] == "104" && r[2] == mc && r[3] == "UHS Ost" && r[4] == ea);
                Assert.Contains(grunddaten, r => r[0] == "102" && r[2] == em && r[4] == "Malteser 2-83" && r[12] == ea);
                Assert.Contains(grunddaten, r => r[0] == "112" && r[2] == ek && r[4] == "Tim" && r[7] == mc);
                Assert.Contains(grunddaten, r => r[0] == "110" && r[2] == etb && r[10] == "Anna Arm" && r[12] == "erledigt");
                Assert.Contains(grunddaten, r => r[0] == "105" && r[2] == gis && r[6] == "Wasserstelle");
                bernd.Sende("20°");
                List<string[]> liste20 = bernd.Warte("102");
                // In answer to 20, field 16 of a 102 record holds the unit's qualification and
                // field 7 of a 104 record the number stored as PLÄTZErot.
                Assert.Contains(liste20, r => r[0] == "102" && r[2] == em && r[16] == "3");
                Assert.Contains(liste20, r => r[0] == "104" && r[2] == mc && r[7] == "4");
            }
        }
    }
}
