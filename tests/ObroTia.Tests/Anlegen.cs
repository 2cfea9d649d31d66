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
    /// server hands out; reads frames and rows of the incident database.
    /// </summary>
    static class Anlegen
    {
        /// <summary>
        /// A short mark that makes the names of one test's objects its own.
        /// </summary>
        public static string Kennung()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>
        /// A new incident (11) at objekt; daten are the fields after it: position, address,
        /// reporter, time, info. Gives back the id of the reply 13.
        /// </summary>
        public static int Einsatz(Client c, string objekt, string daten = "52.5°13.25°Hauptstr. 1°12345°Musterstadt°Meier°2024°5°6°7°8°9°Sturz")
        {
            c.Sende("11°" + objekt + "°" + daten + "°");
            int eid = int.Parse(c.Record("13")[1]);
            c.Warte("103");
            return eid;
        }

        /// <summary>
        /// The incident "Bühne s" with the new units "RTW s" and "KTW s" alerted to it.
        /// </summary>
        public static int EinsatzMitRtwUndKtw(Client c, string s, out int rtw, out int ktw)
        {
            int eid = Einsatz(c, "Bühne " + s);
            rtw = Einsatzmittel(c, "RTW " + s);
            ktw = Einsatzmittel(c, "KTW " + s);
            Alarm(c, eid, rtw);
            Alarm(c, eid, ktw);
            return eid;
        }

        /// <summary>
        /// The broadcast frame after a master-data command (60-67): its list of typ records; the
        /// frame must hold the "29°" record.
        /// </summary>
        public static List<string[]> Liste(Client c, string typ)
        {
            List<string[]> frame = c.Warte(typ);
            Assert.Contains(frame, r => r[0] == "29");
            return frame.Where(r => r[0] == typ).ToList();
        }

        /// <summary>
        /// A new unit (64) and its id.
        /// </summary>
        public static int Einsatzmittel(Client c, string funkruf, string typ = "RTW")
        {
            c.Sende("64°" + funkruf + "°True°" + typ + "°K1°K2°FMS1°ISSI1°M1°3°0°");
            return int.Parse(Liste(c, "102").Single(r => r[4] == funkruf)[2]);
        }

        /// <summary>
        /// A new medical centre (62) and its id.
        /// </summary>
        public static int Versorgung(Client c, string name)
        {
            c.Sende("62°" + name + "°K5°K6°3°4°5°2°0°");
            return int.Parse(Liste(c, "104").Single(r => r[3] == name)[2]);
        }

        /// <summary>
        /// Alerts a unit to an incident (14) at zeit (year°month°day°hour°minute°second) and waits
        /// for the reply 11 and the list 102.
        /// </summary>
        public static void Alarm(Client c, int eid, int emid, string zeit = "2024°5°6°14°31°0")
        {
            c.Sende("14°" + eid + "°" + emid + "°" + zeit + "°");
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
            List<string[]> frame;
            return PatientInVersorgung(c, mcid, name, out frame);
        }

        /// <summary>
        /// A new patient taken in at a medical centre (32), with the frame that lists it.
        /// </summary>
        public static int PatientInVersorgung(Client c, int mcid, string name, out List<string[]> frame)
        {
            c.Sende("32°" + mcid + "°" + name + "°Zora°1970°1°1°w°°°°°1°2°Schnitt°");
            frame = c.Warte("104");
            return int.Parse(frame.Single(r => r[0] == "101" && r[3] == name + ", Zora")[2]);
        }

        /// <summary>
        /// The patients of a medical centre as C104 sends them: id~name~vorname~einstufung~aktiv~Tid.
        /// </summary>
        public static string[] MCPatienten(List<string[]> frame, int mcid)
        {
            return frame.Single(r => r[0] == "104" && r[2] == mcid.ToString())[11].Split('~');
        }

        /// <summary>
        /// The rows of a query on the open incident database (or the one at pfad), each row's
        /// values as objects.
        /// </summary>
        public static List<object[]> Zeilen(Server server, string sql, string pfad = null)
        {
            OleDbConnection con = new OleDbConnection();
            con.ConnectionString = "Data Source=" + (pfad ?? server.Ui(() => server.Feld<TextBox>("tbxDATAplan").Text)) + ";";
            con.Open();
            try
            {
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = con;
                cmd.CommandText = sql;
                List<object[]> zeilen = new List<object[]>();
                OleDbDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    List<object> z = new List<object>();
                    for (int i = 0; ; i++)
                    {
                        try { z.Add(reader[i]); }
                        catch (Exception) { break; }
                    }
                    zeilen.Add(z.ToArray());
                }
                reader.Close();
                return zeilen;
            }
            finally
            {
                con.Close();
            }
        }

        /// <summary>
        /// The rows of Zeilen as text, each row's values joined by |.
        /// </summary>
        public static List<string> ZeilenText(Server server, string sql)
        {
            return Zeilen(server, sql).Select(z => string.Join("|", z.Select(v => v.ToString()))).ToList();
        }
    }
}
