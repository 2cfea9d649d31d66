/*
 * Checks the operations diary, chat, map markers and the TicToc timer against the shared server.
 * Each test logs in through server.Anmelden and sends °-separated commands with Sende. It then
 * collects reply records by code with Warte, Record or Frame. Both the reply fields and the
 * in-memory lists in DATAobjects are compared. Reply records are string arrays split on °, with
 * the code at index 0 and an empty string after the last separator. Earlier tests leave entries in
 * these shared lists, so lookups select by id, incident tag or unique text, never by position.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObroTia;
using ObroTia_2._0._3__SERVER_;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class TagebuchTests
    {
        Server server;

        public TagebuchTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Einsatztagebuch_automatisch_manuell_und_Bemerkung_aendern()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // Creating the incident with this location, reporter, time and info is expected to
                // add an automatic diary entry for it.
                int eid = Anlegen.Einsatz(anna, "Bühne Nord", "52.51°13.41°°°°Herr Kurz°2024°6°1°14°5°0°Kreislauf");
                anna.Sende("35°");
                // Command 35 requests the diary; among the 20 records, the automatic entry is
                // found by the "[Eid: n]" tag in field 10.
                string[] auto = anna.Warte("20").Single(r => r[0] == "20" && r[10].Contains("[Eid: " + eid + "]"));
                // Fields 8 to 11 are the automatic flag ("True"), the author, the generated text
                // and an empty remark.
                Assert.Equal(new[] { "True", "Anna Arm", "Neuer Einsatz [Eid: " + eid + "] - Ort: Bühne Nord, Melder: Herr Kurz, Info: Kreislauf", "" },
                    auto.Skip(8).Take(4));

                // Manual entry fields are year, month, day, hour, minute, second, author, event
                // and remark; the 110 reply pads month and day to two digits, marks the entry
                // "False" for not automatic, and puts the new entry id at index 2.
                anna.Sende("38°2024°6°1°14°20°30°Bernd Bein°Funkgerät 7 defekt°Tausch veranlasst°");
                string[] hand = anna.Warte("110").Single(r => r[0] == "110" && r[11] == "Funkgerät 7 defekt");
                Assert.Equal(new[] { "2024", "06", "01", "14", "20", "30", "False", "Bernd Bein", "Funkgerät 7 defekt", "Tausch veranlasst", "" },
                    hand.Skip(3));
                int id = int.Parse(hand[2]);

                // Command 39 changes only the remark of the given entry; the stored event text and
                // time must stay unchanged.
                anna.Sende("39°" + id + "°Ersatz ausgegeben°");
                Assert.Equal("Ersatz ausgegeben", anna.Warte("110").Single(r => r[0] == "110" && r[2] == id.ToString())[12]);
                Einsatztagebuch eintrag = DATAobjects.ETB.Single(e => e.id == id);
                Assert.Equal("Ersatz ausgegeben", eintrag.bemerkung);
                Assert.Equal("Funkgerät 7 defekt", eintrag.ereignis);
                Assert.Equal(new DateTime(2024, 6, 1, 14, 20, 30), eintrag.zeit);
            }
        }

        [Fact]
        public void Automatischer_Eintrag_nennt_Ort_aus_Objekt_Strasse_oder_kA()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // With no object name, the first incident has a street and town, so the text lists
                // them and omits the Melder part. The second has no address, so the text shows
                // "k.A." followed by the reporter.
                int eid1 = Anlegen.Einsatz(anna, "", "52.5°13.4°Hauptstraße 5°12345°Musterstadt°°2024°6°1°15°0°0°Sturz");
                int eid2 = Anlegen.Einsatz(anna, "", "52.5°13.4°°°°Frau Lang°2024°6°1°15°1°0°Schnitt");
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Neuer Einsatz [Eid: " + eid1 + "] - Ort: Hauptstraße 5, Musterstadt, Info: Sturz");
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Neuer Einsatz [Eid: " + eid2 + "] - Ort: \"k.A.\", Melder: Frau Lang, Info: Schnitt");
            }
        }

        [Fact]
        public void Bemerkung_zu_unbekanntem_Eintrag_meldet_Fehler()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            {
                // Counting first makes Items[fehler] the first row added by the following command.
                int fehler = server.Ui(() => server.Feld<ListView>("lviError").Items.Count);
                anna.Sende("39°987654°nichts°");
                anna.Frame();
                ListViewItem zeile = server.Ui(() => server.Feld<ListView>("lviError").Items[fehler]);
                Assert.Equal("D0003", server.Ui(() => zeile.SubItems[2].Text));
                // The unknown id must not set the remark "nichts" on any existing entry.
                Assert.DoesNotContain(DATAobjects.ETB, e => e.bemerkung == "nichts");
            }
        }

        [Fact]
        public void Chat_und_Kartenmarker_gehen_an_jeden_Client()
        {
            server.Bereit();
            using (Client anna = server.Anmelden("anna", "geheim1"))
            using (Client bernd = server.Anmelden("bernd", "geheim2"))
            {
                // Chat fields are hour, minute, second, sender and text; both clients receive a
                // 109 record with the sender's client id inserted at index 1.
                anna.Sende("36°14°05°09°Anna Arm°Bitte Lage melden°");
                string[] chat = { "109", anna.Id.ToString(), "14", "05", "09", "Anna Arm", "Bitte Lage melden", "" };
                Assert.Equal(chat, anna.Record("109"));
                Assert.Equal(chat, bernd.Record("109"));
                Nachricht n = DATAobjects.Chat.Last();
                Assert.Equal(new[] { "14:05:09", "Anna Arm", "Bitte Lage melden" }, new[] { n.time.ToString("HH:mm:ss"), n.name, n.text });

                // Marker fields are latitude, longitude, category, text and author; both clients
                // receive a 21 record with the new marker id at index 1.
                bernd.Sende("37°52.5123°13.4056°3°Sammelpunkt West°Bernd Bein°");
                string[] marker = bernd.Record("21");
                Assert.Equal(marker, anna.Record("21"));
                Assert.Equal(new[] { "52.5123", "13.4056", "3", "Sammelpunkt West", "Bernd Bein", "" }, marker.Skip(2));
                GISmarker m = DATAobjects.GISmarker.Single(g => g.id == int.Parse(marker[1]));
                // The stored marker is compared as double, int and strings, so it must keep the
                // values exactly as parsed from the command.
                Assert.Equal(new object[] { 52.5123, 13.4056, 3, "Sammelpunkt West", "Bernd Bein" }, new object[] { m.pos.Lat, m.pos.Lng, m.kategorie, m.text, m.verfasser });

                // Command 2 requests base data; the records collected up to the 105 reply must
                // contain the marker (105) and the chat message (109).
                anna.Sende("2°");
                var grunddaten = anna.Warte("105");
                Assert.Contains(grunddaten, r => r[0] == "105" && r[2] == marker[1] && r[7] == "Bernd Bein");
                Assert.Contains(grunddaten, r => r[0] == "109" && r[1] == anna.Id.ToString() && r[6] == "Bitte Lage melden");
            }
        }

        [Fact]
        public void TicToc_zeigt_die_Zeit_zwischen_tic_und_toc()
        {
            server.Bereit();
            // tic starts the timer and toc is run through Starte; Meldung answers its message with
            // OK. The pattern accepts 1.000 to 1.999 s, so the 1200 ms sleep leaves about 0.8 s of
            // slack.
            TicToc.tic();
            Thread.Sleep(1200);
            server.Starte(() => TicToc.toc());
            Assert.Matches(@"^Zeit: 1\.\d{3}s$", server.Meldung("OK"));
        }
    }
}
