/*
 * Exercises clinic and internal transports from request to stored row. Each test uses Anlegen
 * helpers to create its own medical centres and patient, named with Anlegen.Kennung so records
 * from earlier tests cannot match. It then sends transport commands and checks the 23, 108, 10 or
 * 28 reply records, the centre's patient list, the DATAobjects lists and the Transport table.
 * ZeilenText reads the table and returns each row with its columns joined by "|". Record fields
 * are positional: 2 transport id, 3 type, 4 status, 5 patient, 6 centre, 7 target, 8 target text
 * and 23 incident id.
 */
using System.Collections.Generic;
using System.Linq;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class TransportTests
    {
        Server server;

        public TransportTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Transport records carry code 108 even inside a 23 reply frame; Single throws if the
        /// patient appears in none or in more than one, which a fresh patient per test avoids.
        /// </summary>
        static string[] Transport(List<string[]> frame, int pid)
        {
            return frame.Single(r => r[0] == "108" && r[5] == pid.ToString());
        }

        [Fact]
        public void Kliniktransport_anfordern_laden_und_aendern()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                int pid = Anlegen.PatientInVersorgung(c, mc, "Zelt" + s);

                // Clinic request 54 sends patient, centre, target 4 and eight flags, which become
                // ZOinfo, SoSi, RTH, NAW, NEF, RTW, KTW and Taxi. In the reply every unit id is 0
                // and the target text is empty.
                c.Sende("54°" + pid + "°" + mc + "°4°True°False°False°True°False°True°False°False°");
                List<string[]> frame = c.Warte("23");
                string[] t = Transport(frame, pid);
                int tid = int.Parse(t[2]);
                Assert.Equal(new[] { "1", "1", pid + "", mc + "", "4", "", "True", "False", "False", "0", "True", "0", "False", "0", "True", "0", "False", "0", "False", "0", "0", "" }, t.Skip(3));
                // Field 5 of the centre's patient record now holds the new transport id.
                Assert.Equal(tid + "", Anlegen.MCPatienten(frame, mc)[5]);
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Ein Kliniktransport [Tid: " + tid + "] für Zelt" + s + ", Zora [Pid: " + pid + "] wurde angefordert.");

                c.Sende("57°" + tid + "°");
                // Command 57 answers with a 28 record: the transport id, type and status, then
                // patient id, name, first name, birth date and patient fields, followed by the
                // same transport fields as in 108.
                Assert.Equal(new[] { "28", tid + "", "1", "1", pid + "", "Zelt" + s, "Zora", "1970", "01", "01", "2", "Schnitt", mc + "", "4", "", "True", "False", "False", "0", "True", "0", "False", "0", "True", "0", "False", "0", "False", "0", "0", "" }, c.Record("28"));

                // Update 58 sets type 1, status 2, centre, target 5 and the flags, each unit flag
                // followed by its unit id; -1 ids are kept as sent.
                c.Sende("58°" + tid + "°2°" + mc + "°5°False°True°True°11°False°-1°True°12°True°13°False°-1°True°");
                Assert.Equal(new[] { "1", "2", pid + "", mc + "", "5", "", "False", "True", "True", "11", "False", "-1", "True", "12", "True", "13", "False", "-1", "True", "0", "0", "" }, Transport(c.Warte("108"), pid).Skip(3));
                // The table row must match the reply, so the change is stored in the database and
                // not only sent back.
                Assert.Equal(new[] { "1|2|" + pid + "|" + mc + "|5|False|True|True|11|False|-1|True|12|True|13|False|-1|True" },
                    Anlegen.ZeilenText(server, "SELECT Typ, Status, Pid, MCid, ZOid, ZOinfo, SoSi, RTH, RTHid, NAW, NAWid, NEF, NEFid, RTW, RTWid, KTW, KTWid, Taxi FROM Transport WHERE ID=" + tid));
            }
        }

        [Fact]
        public void Interner_Transport_neu_und_mit_Einsatzmitteln_speichern_macht_seinen_Einsatz()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                int mc2 = Anlegen.Versorgung(c, "Zelt " + s);
                // Command 73 gives centre mc coordinates, which later become the location of the
                // transport incident.
                c.Sende("73°" + mc + "°52.51°13.41°");
                c.Warte("104");
                int itw = Anlegen.Einsatzmittel(c, "ITW " + s);
                int pid = Anlegen.PatientInVersorgung(c, mc, "Zelt" + s);

                // Internal request 72 goes from mc to mc2 with an empty target text and two flags;
                // the last number, 2, reappears at index 22, and index 23 (incident) is 0.
                c.Sende("72°" + pid + "°" + mc + "°" + mc2 + "°°True°False°2°");
                string[] t = Transport(c.Warte("23"), pid);
                int tid = int.Parse(t[2]);
                Assert.Equal(new[] { "2", "1", pid + "", mc + "", mc2 + "", "", "True", "False" }, t.Skip(3).Take(8));
                Assert.Equal(new[] { "2", "0", "" }, t.Skip(22));

                // saved without units it is dispatched but makes no incident
                c.Sende("68°" + tid + "°" + mc + "°" + mc2 + "°Zelt°False°False°0°");
                // After this save, status is 2, target text "Zelt", and the incident id is 0 in
                // both the reply and the table.
                t = Transport(c.Warte("108"), pid);
                Assert.Equal(new[] { "2", "2", pid + "", mc + "", mc2 + "", "Zelt", "False", "False" }, t.Skip(3).Take(8));
                Assert.Equal("0", t[23]);
                Assert.Equal(new[] { "2|Zelt|0" }, Anlegen.ZeilenText(server, "SELECT Status, ZOtext, Eid FROM Transport WHERE ID=" + tid));

                // Saving with one unit (count 1, then its id) creates an incident. It is located
                // at centre mc and described as "Transportanforderung INTERN". Its 11 record shows
                // the unit and target mc2, and its 12 record shows the patient. The unit's
                // aktEinsatz and the transport's Eid both become the new incident id.
                c.Sende("68°" + tid + "°" + mc + "°" + mc2 + "°°True°True°1°" + itw + "°");
                List<string[]> einsatz = c.Warte("10");
                int eid = int.Parse(einsatz[0][1]);
                Assert.Equal(new[] { "UHS " + s, "52.51", "13.41", "", "", "", "Transportanforderung INTERN" }, einsatz[0].Skip(3).Take(7));
                string[] em = einsatz.Single(r => r[0] == "11");
                Assert.Equal(new[] { itw + "", "RTW", "ITW " + s, "3", "3" }, em.Skip(1).Take(5));
                Assert.Equal(new[] { "0", mc2 + "", "Zelt " + s, "" }, em.Skip(12));
                Assert.Equal(new[] { "12", pid + "", "Zelt" + s, "Zora", "2", "1", "ITW " + s, "" }, einsatz.Single(r => r[0] == "12"));
                Assert.Equal(eid, DATAobjects.einsatzmittelSAN.Single(x => x.id == itw).aktEinsatz);

                t = Transport(c.Warte("108"), pid);
                Assert.Equal(new[] { "2", "2", pid + "", mc + "", mc2 + "", "", "True", "True" }, t.Skip(3).Take(8));
                Assert.Equal(eid + "", t[23]);
                // ZOid stays mc2 while the target text is now empty.
                Assert.Equal(new[] { "2|" + mc2 + "|True|True|" + eid }, Anlegen.ZeilenText(server, "SELECT Status, ZOid, ZOinfo, SoSi, Eid FROM Transport WHERE ID=" + tid));
            }
        }

        [Fact]
        public void Startfreigabe_entlaesst_den_Patienten_aus_der_Versorgung()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                int mc2 = Anlegen.Versorgung(c, "Zelt " + s);
                int pid = Anlegen.PatientInVersorgung(c, mc, "Zelt" + s);
                c.Sende("72°" + pid + "°" + mc + "°" + mc2 + "°°False°False°0°");
                int tid = int.Parse(Transport(c.Warte("23"), pid)[2]);

                // another status keeps the patient at the centre
                c.Sende("71°" + tid + "°2°");
                List<string[]> frame = c.Warte("108");
                Assert.Equal("2", Transport(frame, pid)[4]);
                // Index 4 of the centre's patient record is the active flag; status 2 leaves it
                // True.
                Assert.Equal("True", Anlegen.MCPatienten(frame, mc)[4]);

                // Granting start release stores status 3 and sets the patient inactive in the
                // reply, in memory and in MedicalcenterPatienten, while the centre record keeps
                // the transport id at index 5.
                c.Sende("71°" + tid + "°" + (int)TransportStatus.StartfreigabeErteilt + "°");
                frame = c.Warte("108");
                Assert.Equal("3", Transport(frame, pid)[4]);
                Assert.Equal(new[] { pid + "", "Zelt" + s, "Zora", "1", "False", tid + "" }, Anlegen.MCPatienten(frame, mc));
                Assert.False(DATAobjects.versorgungSAN.Single(x => x.id == mc).patient.Single(x => x.Pid == pid).aktiv);
                Assert.Equal(new[] { "3" }, Anlegen.ZeilenText(server, "SELECT Status FROM Transport WHERE ID=" + tid));
                Assert.Equal(new[] { "False" }, Anlegen.ZeilenText(server, "SELECT aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc + " AND Pid=" + pid));
            }
        }
    }
}
