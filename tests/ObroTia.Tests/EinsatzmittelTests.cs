/*
 * Tests the unit commands on an incident: alerting (14), setting a status for an incident (15) or
 * for the unit's current incident (30), setting a target (16), setting a position (59), the unit's
 * incident view (29) and a status for every unit of an incident (70). The results are checked in
 * the replies and broadcast frames, in the server's DATAobjects and in the rows of the incident
 * database. Status 7 and 8 are only accepted with a target and a patient of the unit, status 1, 2
 * and 6 take a unit out of its incident, and alerting a unit that is already in the incident
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class EinsatzmittelTests
    {
        Server server;

        public EinsatzmittelTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// The 102 record of unit id in a frame.
        /// </summary>
        static string[] Einsatzmittel(List<string[]> frame, int id)
        {
            // Picks the unit by its id in field 2; field 3 of the same record holds its status.
            return frame.First(x => x[0] == "102" && x[2] == id.ToString());
        }

        [Fact]
        public void Einsatzmittel_im_Einsatz_Status_Ziel_und_Lokalisation()
        {
            server.Bereit();
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int em1 = Anlegen.Einsatzmittel(a, "RTW 1/83-1");
                int em2 = Anlegen.Einsatzmittel(a, "KTW 1/85-1", "KTW");
                int mc = Anlegen.Versorgung(a, "UHS West");
                int e = Anlegen.Einsatz(a, "Zelt 4");

                // This alert is sent by hand rather than through Anlegen.Alarm, so the 11 reply
                // itself can be checked.
                a.Sende("14°" + e + "°" + em1 + "°2024°5°6°10°0°0°");
                // The reply echoes the alert time; fields 12 to 14 hold the target, which reads 2,
                // -1 and k.A. until command 16 sets one.
                Assert.Equal(new[] { "11", em1.ToString(), "RTW", "RTW 1/83-1", "3", "3", "2024", "5", "6", "10", "0", "0", "2", "-1", "k.A.", "" }, a.Record("11"));
                Assert.Equal("3", Einsatzmittel(a.Warte("102"), em1)[3]);
                // Each alert writes a diary entry naming the unit, its id and the incident.
                Assert.Contains(DATAobjects.ETB, x => x.ereignis == "Das Einsatzmittel \"RTW 1/83-1\" [EMid: " + em1 + "] wurde zum Einsatz [Eid: " + e + "] hinzugefügt");
                Anlegen.Alarm(a, e, em2, "2024°5°6°10°1°0");

                // Command 15 names both the incident and the unit; the reply frame starts with a
                // 27 record for the incident.
                a.Sende("15°" + e + "°" + em1 + "°4°2024°5°6°10°5°0°");
                List<string[]> f = a.Warte("27");
                Assert.Equal(new[] { "27", e.ToString() }, f[0]);
                Assert.Equal("4", Einsatzmittel(f, em1)[3]);
                // 30: the status in the unit's current incident
                a.Sende("30°" + em2 + "°4°2024°5°6°10°6°0°");
                f = a.Warte("27");
                Assert.Equal(new[] { "27", e.ToString() }, f[0]);
                Assert.Equal("4", Einsatzmittel(f, em2)[3]);

                // Sets centre mc as em1's target; no reply to 16 is read, and the next wait is for
                // the 102 list after the position command.
                a.Sende("16°" + e + "°" + em1 + "°0°" + mc + "°");
                a.Sende("59°" + em1 + "°52.8°13.55°");
                // Fields 14 and 15 of the unit record hold the position sent with 59.
                Assert.Equal(new[] { "52.8", "13.55" }, Einsatzmittel(a.Warte("102"), em1).Skip(14).Take(2));

                // Command 29 answers with the frame of the unit's current incident: the incident
                // record and then one record for each of its units.
                a.Sende("29°" + em1 + "°");
                List<string[]> r = a.Warte("10");
                Assert.Equal(3, r.Count);
                Assert.Equal(new[] { "10", e.ToString() }, r[0].Take(2));
                // em1 shows status 4 at 10:05 and, in fields 12 to 14, the centre set by command
                // 16.
                Assert.Equal(new[] { "11", em1.ToString(), "RTW", "RTW 1/83-1", "3", "4", "2024", "5", "6", "10", "5", "0", "0", mc.ToString(), "UHS West", "" }, r[1]);
                // em2 carries the status 4 and the time that command 30 sent for it.
                Assert.Equal(new[] { "11", em2.ToString(), "KTW", "KTW 1/85-1", "3", "4", "2024", "5", "6", "10", "6", "0", "2", "-1", "k.A.", "" }, r[2]);

                // Command 70 sets status 2 for every unit of the incident in one step.
                a.Sende("70°" + e + "°2°");
                f = a.Warte("102");
                Assert.Equal("2", Einsatzmittel(f, em1)[3]);
                Assert.Equal("2", Einsatzmittel(f, em2)[3]);
            }
        }

        [Fact]
        public void Status_7_und_8_nur_mit_Ziel_und_Patient()
        {
            server.Bereit();
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int em = Anlegen.Einsatzmittel(a, "RTW Ziel");
                int mc = Anlegen.Versorgung(a, "UHS Ziel");
                int e = Anlegen.Einsatz(a, "Tribüne");
                Anlegen.Alarm(a, e, em, "2024°5°6°11°0°0");

                // without a target: 24
                a.Sende("15°" + e + "°" + em + "°7°2024°5°6°11°1°0°");
                // The 24 reply echoes the incident, the unit, the time with two-digit fields and
                // the requested status.
                Assert.Equal(new[] { "24", e.ToString(), em.ToString(), "2024", "05", "06", "11", "01", "00", "7", "" }, a.Record("24"));
                a.Sende("30°" + em + "°8°2024°5°6°11°2°0°");
                Assert.Equal(new[] { "24", e.ToString(), em.ToString(), "2024", "05", "06", "11", "02", "00", "8", "" }, a.Record("24"));

                // with a target, but no patient of this unit: 25; command 30 first sends the
                // incident's patients as 26 records, the first marked 1
                a.Sende("16°" + e + "°" + em + "°2°Klinikum Nord°");
                // Patients marked KEM belong to no unit, so em still has no patient of its own.
                a.Sende("17°" + e + "°Erst°Eva°1990°1°2°w°°°°°1°0°°KEM°");
                int p1 = int.Parse(a.Record("12")[1]);
                a.Sende("17°" + e + "°Zweit°Zoe°1991°1°2°w°°°°°1°0°°KEM°");
                int p2 = int.Parse(a.Record("12")[1]);
                a.Sende("15°" + e + "°" + em + "°8°2024°5°6°11°3°0°");
                Assert.Equal(new[] { "25", e.ToString(), em.ToString(), "2024", "05", "06", "11", "03", "00", "8", "" }, a.Record("25"));
                a.Sende("30°" + em + "°7°2024°5°6°11°4°0°");
                // This frame holds the 26 patient records followed by the 25 record, and nothing
                // else.
                List<string[]> r = a.Warte("25");
                Assert.Equal(new[] { "26", p1.ToString(), "Erst", "Eva", "1" }, r[0]);
                Assert.Equal(new[] { "26", p2.ToString(), "Zweit", "Zoe", "0" }, r[1]);
                Assert.Equal(new[] { "25", e.ToString(), em.ToString(), "2024", "05", "06", "11", "04", "00", "7", "" }, r[2]);
                Assert.Equal(3, r.Count);
                // The refused status changes nothing: em keeps status 3 from the alert, and no 7
                // or 8 entry is logged.
                Einsatzmittel x = DATAobjects.einsatzmittelSAN.Find(t => t.id == em);
                Assert.Equal(3, x.status);
                Assert.DoesNotContain(x.statuslist, s => s.Status == 7 || s.Status == 8);

                // with a patient of this unit the status is taken
                a.Sende("17°" + e + "°Dritt°Dirk°1992°1°2°m°°°°°1°0°°" + em + "°");
                a.Record("12");
                a.Sende("15°" + e + "°" + em + "°7°2024°5°6°11°5°0°");
                Assert.Equal("7", Einsatzmittel(a.Warte("27"), em)[3]);
                // The accepted status is logged with the incident and the time from the command.
                Assert.Contains(x.statuslist, s => s.Eid == e && s.Status == 7 && s.Zeit == new DateTime(2024, 5, 6, 11, 5, 0));
            }
        }

        [Fact]
        public void Status_1_2_oder_6_nimmt_das_Einsatzmittel_aus_dem_Einsatz()
        {
            server.Bereit();
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int e = Anlegen.Einsatz(a, "Parkplatz");
                int[] em = { Anlegen.Einsatzmittel(a, "RTW Frei"), Anlegen.Einsatzmittel(a, "RTW Wache"), Anlegen.Einsatzmittel(a, "RTW Defekt") };
                foreach (int id in em)
                    Anlegen.Alarm(a, e, id, "2024°5°6°12°0°0");

                // The three statuses are sent through both commands, 15 and 30, with one minute
                // between them.
                a.Sende("15°" + e + "°" + em[0] + "°1°2024°5°6°12°1°0°");
                a.Warte("27");
                a.Sende("30°" + em[1] + "°2°2024°5°6°12°2°0°");
                a.Warte("27");
                a.Sende("15°" + e + "°" + em[2] + "°6°2024°5°6°12°3°0°");
                a.Warte("27");

                // The i-th unit got status 1, 2 or 6 at minute i + 1, which the loop rebuilds to
                // check both memory and database.
                for (int i = 0; i < 3; i++)
                {
                    int status = new[] { 1, 2, 6 }[i];
                    DateTime zeit = new DateTime(2024, 5, 6, 12, i + 1, 0);
                    Einsatzmittel x = DATAobjects.einsatzmittelSAN.Find(t => t.id == em[i]);
                    Assert.Equal(status, x.status);
                    // An aktEinsatz of -1 means the unit is no longer in any incident.
                    Assert.Equal(-1, x.aktEinsatz);
                    // The last log entry holds status 12 for the incident, not the status that was
                    // sent.
                    Assert.Equal(new object[] { e, 12, zeit }, new object[] { x.statuslist.Last().Eid, x.statuslist.Last().Status, x.statuslist.Last().Zeit });
                    Assert.Equal(new object[] { status, -1 }, Anlegen.Zeilen(server, "SELECT Status, aktEinsatz FROM Einsatzmittel WHERE ID=" + em[i]).Single());
                    Assert.Equal(new object[] { e, 12, zeit }, Anlegen.Zeilen(server, "SELECT Eid, Status, Time FROM EinsatzmittelStatus WHERE EMid=" + em[i]).Last());
                }
                // the units stay listed in the incident, with 12 as their last status there
                a.Sende("10°" + e + "°");
                List<string[]> r = a.Warte("10");
                // The expected list is built as "id°12" in the order of em.
                Assert.Equal(em.Select(id => id + "°12"), r.Where(x => x[0] == "11").Select(x => x[1] + "°" + x[5]));

                // a unit without an incident takes the status, and nothing is logged
                Einsatzmittel frei = DATAobjects.einsatzmittelSAN.Find(t => t.id == em[0]);
                int eintraege = frei.statuslist.Count;
                // em[0] has already left the incident, so this status is set but not logged.
                a.Sende("15°" + e + "°" + em[0] + "°2°2024°5°6°12°4°0°");
                a.Warte("27");
                Assert.Equal(2, frei.status);
                Assert.Equal(eintraege, frei.statuslist.Count);
                Assert.Equal(new object[] { 2, -1 }, Anlegen.Zeilen(server, "SELECT Status, aktEinsatz FROM Einsatzmittel WHERE ID=" + em[0]).Single());
                Assert.Equal(eintraege, Anlegen.Zeilen(server, "SELECT Status FROM EinsatzmittelStatus WHERE EMid=" + em[0]).Count);
            }
        }

        [Fact]
        public void Einsatzmittel_schon_im_Einsatz_hinzufuegen_aendert_nichts()
        {
            server.Bereit();
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int em = Anlegen.Einsatzmittel(a, "RTW Doppelt");
                int e = Anlegen.Einsatz(a, "Eingang Nord");
                Anlegen.Alarm(a, e, em, "2024°5°6°13°0°0");
                a.Sende("15°" + e + "°" + em + "°4°2024°5°6°13°1°0°");
                a.Warte("27");
                Einsatzmittel x = DATAobjects.einsatzmittelSAN.Find(t => t.id == em);
                int eintraege = x.statuslist.Count;

                // Alerting the same unit to the same incident a second time.
                a.Sende("14°" + e + "°" + em + "°2024°5°6°13°2°0°");
                // no reply and no broadcast: the next frame is the reply to 10
                a.Sende("10°" + e + "°");
                // Frame reads the next frame; since it starts with the reply to 10, the second
                // alert sent nothing.
                Assert.StartsWith("10°" + e + "°", a.Frame()[0]);
                // The incident still lists the unit exactly once.
                Assert.Single(DATAobjects.einsatz.Find(t => t.id == e).einsatzmittel, em);
                Assert.Equal(4, x.status);
                Assert.Equal(eintraege, x.statuslist.Count);
                // The database also holds only one link row between the incident and the unit.
                Assert.Single(Anlegen.Zeilen(server, "SELECT EMid FROM EinsatzEinsatzmittel WHERE Eid=" + e));
            }
        }
    }
}
