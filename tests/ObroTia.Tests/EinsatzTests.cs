/*
 * Tests login and incident handling through the client protocol against the shared server.
 * Commands go out as records separated by °, and replies and broadcast frames are read with Record
 * and Warte. Anlegen creates the units, medical centres and incidents and returns the ids the
 * server assigns. The tests cover the login results, the complete data load of command 2 together
 * with the master-data request 20 and the diary request 35, and changing and moving an incident.
 * Changes must reach both logged-in clients and be stored in the database.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [Collection("Server")]
    public class EinsatzTests
    {
        Server server;

        public EinsatzTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Anmeldung_falscher_Benutzer_falsches_und_richtiges_Passwort()
        {
            server.Bereit();
            // One user logs in first, then a second connection opens but has not logged in yet.
            Client bernd = server.Anmelden("bernd", "geheim2");
            using (Client c = new Client(server.Port))
            {
                // a client that logs out before this one has logged in doesn't disturb its login
                bernd.Dispose();
                // Waits until the first client's entry has left the server's client list, so its
                // logout is over before the other connection logs in.
                Server.Warte(() => !server.Ui(() => server.Feld<ListView>("lviClients").Items.ContainsKey(bernd.Id.ToString())));
                // An unknown login gets U, a known login with the wrong password gets P and the
                // right password gets Y, all on the same connection.
                Assert.Equal("U", c.Anmelden(1, "niemand", ServerFrame.CreateMD5("geheim1")));
                Assert.Equal("P", c.Zugang("anna", ServerFrame.CreateMD5("geheim2")));
                Assert.Equal("Y", c.Zugang("anna", ServerFrame.CreateMD5("geheim1")));
                // After a successful login the client holds the user's full name from the server.
                Assert.Equal("Anna Arm", c.Name);
            }
        }

        [Fact]
        public void Grunddaten_Einsatzmittel_Versorgung_und_Tagebuch_laden()
        {
            server.Bereit();
            // Diagnosis keys and hospitals come with the incident database
            string pfad = server.NeueDatenbank(Path.Combine(server.Ordner, "Grunddaten.accdb"), "Grunddatenfest");
            // Zeilen runs the INSERT on the file at pfad and returns no rows; this happens before
            // the server opens the file.
            Anlegen.Zeilen(server, "INSERT INTO Diagnoseschlüssel (Diagnose) VALUES ('Schädel-Hirn-Trauma')", pfad);
            Anlegen.Zeilen(server, "INSERT INTO Krankenhäuser (Name, xPos, yPos, Info) VALUES ('Klinikum Süd', 52.45, 13.3, 'Notaufnahme')", pfad);
            server.Oeffne(pfad);
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int em = Anlegen.Einsatzmittel(a, "RTW Grunddaten");
                int mc = Anlegen.Versorgung(a, "UHS Grunddaten");
                int e = Anlegen.Einsatz(a, "Bühne Grunddaten");
                // The expected unit and centre records; field 1 differs from frame to frame, so
                // the comparisons below leave it out or set it explicitly.
                string[] einsatzmittel = { "102", em.ToString(), "2", "RTW Grunddaten", "True", "RTW", "K1", "K2", "FMS1", "ISSI1", "M1", "0", "KP", "0", "0", "3", "True", "" };
                string[] versorgung = { "104", mc.ToString(), "UHS Grunddaten", "0", "K5", "K6", "3", "4", "5", "2", "KP", "0", "0", "" };
                // The diary text the server writes for a new incident, built from its id, object,
                // reporter and info.
                string tagebuch = "Neuer Einsatz [Eid: " + e + "] - Ort: Bühne Grunddaten, Melder: Meier, Info: Sturz";

                a.Sende("2°");
                List<string[]> r = a.Warte("2");
                List<string> typen = r.Select(x => x[0]).ToList();
                // The frame opens with this fixed record of type 2.
                Assert.Equal(new[] { "2", "0", "?", "" }, r[0]);
                Assert.Contains(r, x => x[0] == "2" && x[2] == "Schädel-Hirn-Trauma");
                // x[1] is compared with itself, so the hospital's id can be any value.
                Assert.Contains(r, x => x.SequenceEqual(new[] { "3", x[1], "Klinikum Süd", "52.45", "13.3", "Notaufnahme", "" }));
                Assert.Contains(r, x => x.Where((f, i) => i != 1).SequenceEqual(einsatzmittel));
                // In the type-2 frame, field 1 of the incident record reads 4, as it does for the
                // centre record.
                Assert.Contains(r, x => x.SequenceEqual(new[] { "103", "4", e.ToString(), "Bühne Grunddaten", "Hauptstr. 1", "12345", "Musterstadt", "Meier", "True", "52.5", "13.25", "" }));
                Assert.Contains(r, x => x.SequenceEqual(new[] { "104", "4" }.Concat(versorgung.Skip(1))));
                Assert.Contains(r, x => x.SequenceEqual(new[] { "106", "Grunddatenfest", "Messehalle 3", "Musterstadt", "52.5", "13.25", "Verein e.V.", "0301234", "" }));
                // The diary record carries the logged-in user's full name in field 10 and the text
                // in field 11.
                Assert.Contains(r, x => x[0] == "110" && x[10] == "Anna Arm" && x[11] == tagebuch);
                // the lists in their order; an empty list is sent as "0°" (patients, markers,
                // vehicles, transports, chat, sections, staff: here all empty but the chat)
                Assert.Equal(new[] { "2", "3", "102", "103", "104", "106", "110" }, typen.Where(t => t != "0" && t != "109").Distinct());
                // Seven lists are empty; when the chat holds entries, one of them is filled, so
                // only six "0" records appear.
                Assert.Equal(DATAobjects.Chat.Count == 0 ? 7 : 6, typen.Count(t => t == "0"));

                a.Sende("20°");
                r = a.Warte("102");
                // Command 20 returns only units and centres, one record for each entry of
                // einsatzmittelSAN and versorgungSAN.
                Assert.Equal(new[] { "102", "104" }, r.Select(x => x[0]).Distinct());
                Assert.Equal(DATAobjects.einsatzmittelSAN.Count + DATAobjects.versorgungSAN.Count, r.Count);
                Assert.Contains(r, x => x.Where((f, i) => i != 1).SequenceEqual(einsatzmittel));
                Assert.Contains(r, x => x.Where((f, i) => i != 1).SequenceEqual(versorgung));

                a.Sende("35°");
                r = a.Warte("20");
                // Command 35 returns one record for each diary entry held in DATAobjects.ETB.
                Assert.Equal(DATAobjects.ETB.Count, r.Count);
                Assert.Contains(r, x => x[0] == "20" && x[8] == "True" && x[9] == "Anna Arm" && x[10] == tagebuch && x[11] == "");
            }
        }

        [Fact]
        public void Einsatz_neu_aendern_und_versenden()
        {
            server.Bereit();
            using (Client a = server.Anmelden("anna", "geheim1"))
            {
                int em = Anlegen.Einsatzmittel(a, "RTW Halle");
                int e;
                // A second client is logged in to check that every broadcast reaches both
                // connections.
                using (Client b = server.Anmelden("bernd", "geheim2", 2))
                {
                    a.Sende("11°Halle 2°52.5°13.25°Hauptstr. 1°12345°Musterstadt°Meier°2024°5°6°7°8°9°Sturz°");
                    e = int.Parse(a.Record("13")[1]);
                    // The 103 list holds every incident, so the new one is picked out by its id in
                    // field 2.
                    foreach (Client c in new[] { a, b })
                        Assert.Equal(new[] { "Halle 2", "Hauptstr. 1", "12345", "Musterstadt", "Meier", "True", "52.5", "13.25", "" },
                            c.Warte("103").First(x => x[2] == e.ToString()).Skip(3));

                    // Command 12 replaces all fields of the incident and sets its active flag to
                    // False.
                    a.Sende("12°" + e + "°Halle 3°52.6°13.35°Nebenstr. 2°54321°Beispielort°Müller°2024°5°6°8°9°10°Sturz mit Kopf°False°");
                    foreach (Client c in new[] { a, b })
                    {
                        // Each client gets a frame that starts with a 27 record naming the
                        // incident, followed by the updated list.
                        List<string[]> f = c.Warte("27");
                        Assert.Equal(new[] { "27", e.ToString() }, f[0]);
                        Assert.Equal(new[] { "Halle 3", "Nebenstr. 2", "54321", "Beispielort", "Müller", "False", "52.6", "13.35", "" },
                            f.First(x => x[0] == "103" && x[2] == e.ToString()).Skip(3));
                    }

                    // Command 40 changes only the position, which sits in fields 9 and 10 of the
                    // 103 record.
                    a.Sende("40°" + e + "°52.7°13.45°");
                    foreach (Client c in new[] { a, b })
                        Assert.Equal(new[] { "52.7", "13.45", "" }, c.Warte("103").First(x => x[2] == e.ToString()).Skip(9));
                }
                // The stored row holds the second edit's object, time and active flag together
                // with the position from command 40.
                object[] zeile = Anlegen.Zeilen(server, "SELECT Objekt, xPos, yPos, Zeit, Aktiv FROM Einsatz WHERE ID=" + e).Single();
                Assert.Equal(new object[] { "Halle 3", 52.7, 13.45, new System.DateTime(2024, 5, 6, 8, 9, 10), false }, zeile);

                Anlegen.Alarm(a, e, em, "2024°5°6°8°15°0");
                // The patient is assigned to unit em, so the incident view shows that unit's call
                // sign for the patient.
                a.Sende("17°" + e + "°Kranz°Karl°1980°2°3°m°Weg 1°11111°Ort°0123°2°5°Info°" + em + "°");
                int pid = int.Parse(a.Record("12")[1]);

                a.Sende("10°" + e + "°");
                List<string[]> r = a.Warte("10");
                // Command 10 returns the incident record, one record for the alerted unit and one
                // for the patient.
                Assert.Equal(3, r.Count);
                Assert.Equal(new[] { "10", e.ToString(), "0", "Halle 3", "52.7", "13.45", "Nebenstr. 2", "54321", "Beispielort", "Müller", "2024", "5", "6", "8", "9", "10", "Sturz mit Kopf", "False", "" }, r[0]);
                Assert.Equal(new[] { "11", em.ToString(), "RTW", "RTW Halle", "3", "3", "2024", "5", "6", "8", "15", "0", "2", "-1", "k.A.", "" }, r[1]);
                // The patient's status is taken from the server's own object, since the test never
                // sets it.
                Assert.Equal(new[] { "12", pid.ToString(), "Kranz", "Karl", "5", DATAobjects.patient.Find(x => x.id == pid).status.ToString(), "RTW Halle", "" }, r[2]);
            }
        }
    }
}
