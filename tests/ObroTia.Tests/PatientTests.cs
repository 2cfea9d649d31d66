using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    /// <summary>
    /// Makes the objects a test needs with the clients' own commands and gives back the ids the
    /// server hands out; reads rows of the open incident database.
    /// </summary>
    static class Anlegen
    {
        public static string Kennung()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        public static int Einsatz(Client c, string objekt)
        {
            c.Sende("11°" + objekt + "°52.5°13.4°Hauptstr. 1°10115°Berlin°Meier°2024°5°6°14°30°0°Sturz°");
            int eid = int.Parse(c.Record("13")[1]);
            c.Warte("103");
            return eid;
        }

        public static int Einsatzmittel(Client c, string funkruf)
        {
            c.Sende("64°" + funkruf + "°True°RTW°K1°K2°FMS°ISSI°Melder°2°0°");
            c.Warte("29");
            return DATAobjects.einsatzmittelSAN.Single(x => x.funkruf == funkruf).id;
        }

        public static int Versorgung(Client c, string name)
        {
            c.Sende("62°" + name + "°K3°K4°2°3°4°1°0°");
            c.Warte("29");
            return DATAobjects.versorgungSAN.Single(x => x.name == name).id;
        }

        public static void Alarm(Client c, int eid, int emid)
        {
            c.Sende("14°" + eid + "°" + emid + "°2024°5°6°14°31°0°");
            c.Record("11");
            c.Warte("102");
        }

        /// <summary>
        /// A new patient in an incident (17); einsatzmittel is "KEM" or unit ids joined by ~.
        /// </summary>
        public static int Patient(Client c, int eid, string name, string einsatzmittel)
        {
            c.Sende("17°" + eid + "°" + name + "°Max°1980°2°3°m°Weg 1°12345°Ort°0301°2°7°Sturz°" + einsatzmittel + "°");
            int pid = int.Parse(c.Record("12")[1]);
            c.Warte("101");
            return pid;
        }

        /// <summary>
        /// A new patient taken in at a medical centre (32).
        /// </summary>
        public static int PatientInVersorgung(Client c, int mcid, string name)
        {
            c.Sende("32°" + mcid + "°" + name + "°Zora°1970°1°1°w°°°°°1°2°Schnitt°");
            List<string[]> frame = c.Warte("104");
            return int.Parse(frame.Single(r => r[0] == "101" && r[3] == name + ", Zora")[2]);
        }

        /// <summary>
        /// The rows of a query on the open incident database, columns joined by |.
        /// </summary>
        public static List<string> Zeilen(Server server, string sql, int spalten)
        {
            OleDbConnection con = new OleDbConnection();
            con.ConnectionString = "Data Source=" + server.Ui(() => server.Feld<TextBox>("tbxDATAplan").Text) + ";";
            con.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = con;
            cmd.CommandText = sql;
            OleDbDataReader reader = cmd.ExecuteReader();
            List<string> zeilen = new List<string>();
            while (reader.Read())
                zeilen.Add(string.Join("|", Enumerable.Range(0, spalten).Select(i => reader[i].ToString())));
            reader.Close();
            con.Close();
            return zeilen;
        }

        /// <summary>
        /// The patients of a medical centre as C104 sends them: id~name~vorname~einstufung~aktiv~Tid.
        /// </summary>
        public static string[] MCPatienten(List<string[]> frame, int mcid)
        {
            return frame.Single(r => r[0] == "104" && r[2] == mcid.ToString())[11].Split('~');
        }
    }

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
                string s = Anlegen.Kennung();
                int eid = Anlegen.Einsatz(c, "Bühne " + s);
                int rtw = Anlegen.Einsatzmittel(c, "RTW " + s);
                int ktw = Anlegen.Einsatzmittel(c, "KTW " + s);
                Anlegen.Alarm(c, eid, rtw);
                Anlegen.Alarm(c, eid, ktw);

                c.Sende("17°" + eid + "°Muster" + s + "°Max°1980°2°3°m°Weg 1°12345°Ort°0301°2°7°Sturz°" + rtw + "~" + ktw + "°");
                string[] neu = c.Record("12");
                int pid = int.Parse(neu[1]);
                Assert.Equal(new[] { "Muster" + s, "Max", "7", "1", "RTW " + s + "\nKTW " + s, "" }, neu.Skip(2));
                Assert.Contains(c.Warte("101"), r => r[2] == neu[1] && r[3] == "Muster" + s + ", Max" && r[4] == "03.02.1980" && r[7] == "1");
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid).patienten);
                Assert.Equal(new[] { "1|Muster" + s + "|m|Sturz" }, Anlegen.Zeilen(server, "SELECT Status, [Name], Geschlecht, Info FROM Patienten WHERE ID=" + pid, 4));
                Assert.Equal(new[] { rtw + "", ktw + "" }, Anlegen.Zeilen(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid, 1));

                // 56 answers only with the patient list to every client
                c.Sende("56°" + eid + "°Neu" + s + "°Nina°1990°4°5°w°Weg 2°12345°Ort°0302°1°3°Info2°KEM°");
                int pid2 = int.Parse(c.Warte("101").Single(r => r[0] == "101" && r[3] == "Neu" + s + ", Nina")[2]);
                Assert.Contains(pid2, DATAobjects.einsatz.Single(e => e.id == eid).patienten);

                c.Sende("18°" + pid + "°" + eid + "°");
                Assert.Equal(new[] { "15", neu[1], "Muster" + s, "Max", "1980", "02", "03", "m", "Weg 1", "12345", "Ort", "0301", "2", "7", "Sturz", "RTW " + s + " / KTW " + s, "" }, c.Record("15"));
                c.Sende("18°" + pid2 + "°" + eid + "°");
                Assert.Equal("keine Einsatzmittel zugewiesen", c.Record("15")[15]);
                c.Sende("53°" + pid + "°");
                Assert.Equal(new[] { "22", neu[1], "Muster" + s, "Max", "1980", "02", "03", "7", "Sturz", "" }, c.Record("22"));
                c.Sende("69°" + pid + "°");
                Assert.Equal(new[] { "30", neu[1], "Muster" + s, "Max", "1980", "02", "03", "7", "Sturz", "" }, c.Record("30"));

                c.Sende("19°" + pid + "°Muster" + s + "°Moritz°1981°3°4°d°Weg 3°54321°Dorf°0303°3°8°Info3°");
                Assert.Contains(c.Warte("101"), r => r[2] == neu[1] && r[3] == "Muster" + s + ", Moritz" && r[4] == "04.03.1981" && r[5] == "3" && r[6] == "8");
                Patient p = DATAobjects.patient.Single(x => x.id == pid);
                Assert.Equal(new object[] { "Moritz", "d", "Weg 3", "54321", "Dorf", "0303", "Info3", new DateTime(1981, 3, 4) },
                    new object[] { p.vorname, p.geschlecht, p.straße, p.postleitzahl, p.ort, p.telefon, p.info, p.geburtsdatum });
                Assert.Equal(2, p.einsatzmittel.Count);
                Assert.Equal(new[] { "Moritz|" + new DateTime(1981, 3, 4) + "|d|Weg 3|54321|Dorf|0303|3|8|Info3" },
                    Anlegen.Zeilen(server, "SELECT Vorname, Geburtsdatum, Geschlecht, Straße, Postleitzahl, Ort, Telefon, Einstufung, Schlüssel, Info FROM Patienten WHERE ID=" + pid, 10));
            }
        }

        [Fact]
        public void Einsatzmittel_zuweisen_und_bekannten_Patienten_zum_Einsatz_hinzufuegen()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int eid = Anlegen.Einsatz(c, "Bühne " + s);
                int rtw = Anlegen.Einsatzmittel(c, "RTW " + s);
                int ktw = Anlegen.Einsatzmittel(c, "KTW " + s);
                Anlegen.Alarm(c, eid, rtw);
                Anlegen.Alarm(c, eid, ktw);
                int pid = Anlegen.Patient(c, eid, "Muster" + s, rtw.ToString());
                Patient p = DATAobjects.patient.Single(x => x.id == pid);

                // 28 replaces the units of the patient in this incident
                c.Sende("28°" + eid + "°" + pid + "°" + ktw + "°");
                List<string[]> liste = c.Warte("102");
                Assert.Equal(pid + "~Muster" + s + ", Max", liste.Single(r => r[0] == "102" && r[2] == ktw.ToString())[13]);
                Assert.Equal("KP", liste.Single(r => r[0] == "102" && r[2] == rtw.ToString())[13]);
                Assert.Equal(new[] { ktw }, p.einsatzmittel.Where(x => x.Eid == eid).Select(x => x.EMid));
                Assert.Equal(new[] { ktw + "" }, Anlegen.Zeilen(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid, 1));

                // 55 adds one unit (no answer); 31 adds the patient to a second incident and keeps
                // the units of the first
                c.Sende("55°" + eid + "°" + rtw + "°" + pid + "°");
                int eid2 = Anlegen.Einsatz(c, "Zelt " + s);
                c.Sende("31°" + eid2 + "°" + pid + "°");
                Assert.Equal(new[] { "12", pid + "", "Muster" + s, "Max", "7", "1", "keine Zuweisung", "" }, c.Record("12"));
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid2).patienten);
                Assert.Equal(new[] { ktw, rtw }, p.einsatzmittel.Where(x => x.Eid == eid).Select(x => x.EMid));
                Assert.Equal(new[] { ktw + "", rtw + "" }, Anlegen.Zeilen(server, "SELECT EMid FROM PatientenEinsatzmittel WHERE Pid=" + pid + " AND Eid=" + eid, 1));

                // a patient already in the incident is not added again and gets no answer
                c.Sende("31°" + eid2 + "°" + pid + "°", "10°" + eid + "°");
                List<string[]> einsatz = c.Frame().Select(r => r.Split('°')).ToList();
                Assert.Equal("10", einsatz[0][0]);
                Assert.Equal("KTW " + s + "\nRTW " + s, einsatz.Single(r => r[0] == "12" && r[1] == pid.ToString())[6]);
                Assert.Equal(1, DATAobjects.einsatz.Single(e => e.id == eid2).patienten.Count(x => x == pid));
            }
        }

        [Fact]
        public void Versorgung_Patient_aufnehmen_entlassen_wieder_aufnehmen_und_lokalisieren()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                MedicalCenter m = DATAobjects.versorgungSAN.Single(x => x.id == mc);

                c.Sende("32°" + mc + "°Zelt" + s + "°Zora°1970°1°1°w°°°°°1°2°Schnitt°");
                List<string[]> frame = c.Warte("104");
                int pid = int.Parse(frame.Single(r => r[0] == "101" && r[3] == "Zelt" + s + ", Zora")[2]);
                Assert.Equal(new[] { pid + "", "Zelt" + s, "Zora", "1", "True", "-1" }, Anlegen.MCPatienten(frame, mc));
                Assert.Equal(1, DATAobjects.patient.Single(x => x.id == pid).status);
                Assert.Equal(new[] { "1|Zelt" + s }, Anlegen.Zeilen(server, "SELECT Status, [Name] FROM Patienten WHERE ID=" + pid, 2));
                Assert.Equal(new[] { pid + "|True" }, Anlegen.Zeilen(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc, 2));
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Das UHS " + s + " [MCid: " + mc + "] hat den Patienten \"Zelt" + s + ", Zora\" [Pid: " + pid + "] aufgenommen");

                c.Sende("34°" + mc + "°" + pid + "°");
                Assert.Equal("False", Anlegen.MCPatienten(c.Warte("104"), mc)[4]);
                Assert.False(m.patient.Single(x => x.Pid == pid).aktiv);
                Assert.Equal(new[] { pid + "|False" }, Anlegen.Zeilen(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc, 2));

                // a patient known at the centre is taken in again on the same row, another known
                // patient gets a row of its own
                c.Sende("33°" + mc + "°" + pid + "°");
                Assert.Equal("True", Anlegen.MCPatienten(c.Warte("104"), mc)[4]);
                int eid = Anlegen.Einsatz(c, "Bühne " + s);
                int pid2 = Anlegen.Patient(c, eid, "Muster" + s, "KEM");
                c.Sende("33°" + mc + "°" + pid2 + "°");
                Assert.Equal(new[] { pid + "", "Zelt" + s, "Zora", "1", "True", "-1", pid2 + "", "Muster" + s, "Max", "2", "True", "-1" }, Anlegen.MCPatienten(c.Warte("104"), mc));
                Assert.Equal(new[] { pid + "|True", pid2 + "|True" }, Anlegen.Zeilen(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc, 2));

                c.Sende("73°" + mc + "°52.51°13.41°");
                string[] lage = c.Warte("104").Single(r => r[0] == "104" && r[2] == mc.ToString());
                Assert.Equal(new[] { "52.51", "13.41", "" }, lage.Skip(12));
                Assert.Equal(new[] { 52.51, 13.41 }, new[] { m.xPos, m.yPos });
                Assert.Equal(new[] { "52.51|13.41" }, Anlegen.Zeilen(server, "SELECT xPos, yPos FROM Medicalcenter WHERE ID=" + mc, 2));
            }
        }

        [Fact]
        public void Status_8_am_MedicalCenter_uebergibt_die_Patienten_des_Einsatzmittels()
        {
            server.Bereit();
            using (Client c = server.Anmelden("anna", "geheim1"))
            {
                string s = Anlegen.Kennung();
                int mc = Anlegen.Versorgung(c, "UHS " + s);
                int eid = Anlegen.Einsatz(c, "Bühne " + s);
                int rtw = Anlegen.Einsatzmittel(c, "RTW " + s);
                int ktw = Anlegen.Einsatzmittel(c, "KTW " + s);
                Anlegen.Alarm(c, eid, rtw);
                Anlegen.Alarm(c, eid, ktw);
                MedicalCenter m = DATAobjects.versorgungSAN.Single(x => x.id == mc);
                Einsatzmittel einsatzmittel = DATAobjects.einsatzmittelSAN.Single(x => x.id == rtw);

                // without a target the status is refused (24), with a target but no patient too (25)
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°40°0°");
                Assert.Equal(new[] { "24", eid + "", rtw + "", "2024", "05", "06", "14", "40", "00", "8", "" }, c.Record("24"));
                c.Sende("16°" + eid + "°" + rtw + "°0°" + mc + "°");
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°41°0°");
                Assert.Equal("25", c.Record("25")[0]);
                Assert.Equal(3, einsatzmittel.status);
                Assert.Empty(m.patient);

                // a unit with a patient and a free-text target reaches it: no handover
                int pidText = Anlegen.Patient(c, eid, "Frei" + s, ktw.ToString());
                c.Sende("16°" + eid + "°" + ktw + "°2°Klinikum°");
                c.Sende("15°" + eid + "°" + ktw + "°8°2024°5°6°14°42°0°");
                Assert.DoesNotContain(c.Warte("27"), r => r[0] == "104");
                Assert.Equal(8, DATAobjects.einsatzmittelSAN.Single(x => x.id == ktw).status);

                // status 8 at the medical centre: the unit's patient is handed over
                int pid = Anlegen.Patient(c, eid, "Muster" + s, rtw.ToString());
                c.Sende("15°" + eid + "°" + rtw + "°8°2024°5°6°14°45°0°");
                List<string[]> frame = c.Warte("27");
                Assert.Equal(new[] { pid + "", "Muster" + s, "Max", "2", "True", "-1" }, Anlegen.MCPatienten(frame, mc));
                Assert.Equal("8", frame.Single(r => r[0] == "102" && r[2] == rtw.ToString())[3]);
                Assert.True(m.patient.Single(x => x.Pid == pid).aktiv);
                Assert.Equal(new[] { pid + "|True" }, Anlegen.Zeilen(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc, 2));
                Patient p = DATAobjects.patient.Single(x => x.id == pid);
                Assert.Equal(1, p.status);
                Assert.Empty(p.historie);
                Assert.Contains(pid, DATAobjects.einsatz.Single(e => e.id == eid).patienten);
                Assert.Contains(DATAobjects.ETB, e => e.ereignis == "Das UHS " + s + " [MCid: " + mc + "] hat den Patienten \"Muster" + s + ", Max\" [Pid: " + pid + "] aus einem Einsatz [Eid: " + eid + "] übernommen.");
                Assert.DoesNotContain(m.patient, x => x.Pid == pidText);

                // after a discharge the same patient comes again with status 8 in the unit's
                // current incident (30): taken in again on its row
                c.Sende("34°" + mc + "°" + pid + "°");
                c.Warte("104");
                c.Sende("30°" + rtw + "°8°2024°5°6°14°50°0°");
                Assert.Equal("True", Anlegen.MCPatienten(c.Warte("27"), mc)[4]);
                Assert.Equal(new[] { pid + "|True" }, Anlegen.Zeilen(server, "SELECT Pid, aktiv FROM MedicalcenterPatienten WHERE MCid=" + mc, 2));
            }
        }
    }
}
