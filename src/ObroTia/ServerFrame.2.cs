/*
 * Serves one request from a connected TCP client inside an asynchronous read callback, then waits
 * for that client's next request. A one-byte header gives the body size in 1024-byte blocks. The
 * body text is split into commands with '^' and into fields with '°', and each command is
 * dispatched by its numeric code to data-model helpers and to AUTOETB log entries. Replies are
 * gathered in two lists: one goes back to the requesting connection with the same block framing,
 * and the other goes to every client through XsendToAll. The whole handler runs while holding
 * NetworkMutex and ends by starting a new one-byte BeginRead that calls this method again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Threading;
using System.Windows.Forms;
using System.Media;
using GMap.NET;

namespace ObroTia
{
    public partial class ServerFrame : System.Windows.Forms.Form
    {
        /// <summary>
        /// Completion callback for a one-byte BeginRead. result.AsyncState must be the connection
        /// id, and the header byte must already sit in that connection's streambyte buffer. A
        /// header of 0, or a read that fails or returns nothing, ends the session. Any other header
        /// value n means n×1024 body bytes follow; for example, header 3 means 3072 bytes. The
        /// disconnect branch, both error returns and the normal end each release NetworkMutex once.
        /// </summary>
        private void newServerInput(IAsyncResult result)
        {
            // The mutex stays held through the read, every command, the direct reply, the
            // broadcast and both sleeps. Callbacks for other connections also enter through this
            // method, so they wait until this request has been fully handled.
            NetworkMutex.WaitOne();
            // The id comes from the state argument of BeginRead calls such as the one at the end
            // of this method, which passes uID again for the next request.
            int uID = (int)result.AsyncState;
            byte[] b;
            // b first points at the connection's header buffer. Its first element is the single
            // byte that the finished BeginRead filled.
            b = tcpStream.Find(Tfind => Tfind.id == uID).streambyte;
            int gelesen;
            try
            {
                // EndRead reports how many header bytes arrived. An exception is mapped to 0 bytes
                // so that a broken connection takes the same path as a clean close.
                gelesen = tcpStream.Find(Tfind => Tfind.id == uID).stream.EndRead(result);
            }
            catch
            {
                gelesen = 0;
            }
            if (b[0] == 0 || gelesen == 0)       //Client möchte sich abmelden oder hat die Verbindung geschlossen
            {
                // The steps run in a fixed order: the stream is closed, removeClient runs while
                // the tcpStream entry still exists, and only then is the entry dropped and the
                // mutex released.
                tcpStream.Find(Tfind => Tfind.id == uID).stream.Close();
                removeClient(uID);
                tcpStream.Remove(tcpStream.Find(Tfind => Tfind.id == uID));
                NetworkMutex.ReleaseMutex();
            }
            else //Client sendet Befehl
            {
                int length = tcpStream.Find(Tfind => Tfind.id == uID).streambyte[0] * 1024; //Achtung: streambyte muss in Block aus 1024 unterteilt werden
                // The header buffer is left alone and a new buffer of the exact body size replaces
                // b, so streambyte can be reused for the next BeginRead.
                b = new byte[length];
                try
                {
                    //Ein Paket kann in mehreren Teilen ankommen: lesen, bis alle Blöcke da sind
                    for (int n = 0; n < length; n += gelesen)
                    {
                        // Read may return fewer bytes than requested, so n advances by the amount
                        // actually read. For example, a 2048-byte body arriving as 1460 and then
                        // 588 bytes needs two passes. A return of 0 means the peer closed the
                        // connection, and the throw sends it to the catch below.
                        gelesen = tcpStream.Find(Tfind => Tfind.id == uID).stream.Read(b, n, length - n);
                        if (gelesen == 0)
                            throw new System.IO.IOException("Verbindung geschlossen");
                    }
                }
                catch
                {
                    // The entry is removed and the mutex released before ERROR and removeClient
                    // run. Those two calls therefore execute without holding NetworkMutex.
                    tcpStream.RemoveAt(tcpStream.FindIndex(TFind => TFind.id == uID));

                    NetworkMutex.ReleaseMutex();
                    ERROR("Verbindung zum Client " + uID + " ist abgebrochen", "N0001");
                    removeClient(uID);
                    return;
                }
                int clientID = -1;
                int command = -1;
                // The whole block area is decoded, so any filler bytes after the command text
                // become part of the last '^' piece.
                string MESSAGE = System.Text.Encoding.Default.GetString(b);
                // One packet can carry several commands. They run in order, and their results
                // build up in the two reply lists, which are sent together after the loop.
                string[] key = MESSAGE.Split('^');
                // Entries in send go only to this connection. Entries in sendAll are passed to
                // XsendToAll after the direct reply has been written.
                List<string> send = new List<string>();
                List<string> sendAll = new List<string>();
                for (int n = 0; n < key.Count(); n++)
                {
                    // Dvars[0] holds a client id, Dvars[1] the command number, and the rest are
                    // command-specific. For example, "3°40°12°52.5°13.4" gives clientID 3, command
                    // 40 and the three position fields for that command.
                    string[] Dvars = key[n].Split('°');
                    try
                    {
                        // If either leading field fails to parse, the whole connection is dropped,
                        // not just this command. Commands earlier in the same packet have already
                        // run, but their queued replies are lost because the return skips the
                        // sending code.
                        clientID = int.Parse(Dvars[0]);
                        command = int.Parse(Dvars[1]);
                    }
                    catch
                    {
                        tcpStream.RemoveAt(tcpStream.FindIndex(TFind => TFind.id == uID));
                        NetworkMutex.ReleaseMutex();
                        ERROR("Verbindung zum Client " + uID + " ist abgebrochen", "N0002");
                        removeClient(uID);
                        return;
                    }
                    // This is the user id stored with the connection entry. It is passed to
                    // AUTOETB as the author of every automatic log entry written by the commands
                    // below.
                    int user = tcpStream.Find(UserFind => UserFind.id == uID).uid;
                    //Ein fehlerhafter Befehl wird gemeldet, die Verbindung und die übrigen Befehle bleiben
                    try
                    {
                    // Any exception inside a case goes to the N0003 catch and processing moves on
                    // to the next command. Examples are a missing field (IndexOutOfRange), a
                    // non-numeric field (FormatException), or a lookup that finds nothing and is
                    // then dereferenced. Entries a case added to send or sendAll before failing
                    // stay queued and are still sent.
                    switch (command)
                    {
                        // 1: << Anmeldung >>

                        case 1:
                            {
                                string THEuser = Dvars[2];
                                int ANA_log = int.Parse(Dvars[3]);
                                break;
                            }

                        // 2: << Grunddaten laden >>

                        case 2:
                            {
                                // Command 2 returns a full snapshot to the requester only. It
                                // sends one "2°id°diagnose°" entry per diagnosis key and one
                                // "3°id°name°xPos°yPos°info°" entry per hospital, followed by one
                                // entry from each of the twelve C101–C112 builders in a fixed
                                // order.
                                for (int d = 0; d < DATAobjects.diagnoseschlüssel.Count; d++)
                                {
                                    string diag = "2°";
                                    diag = diag + DATAobjects.diagnoseschlüssel[d].id + "°";
                                    diag = diag + DATAobjects.diagnoseschlüssel[d].diagnose + "°";
                                    send.Add(diag);
                                }
                                for (int h = 0; h < DATAobjects.krankenhäuser.Count; h++)
                                {
                                    string hos = "3°";
                                    hos = hos + DATAobjects.krankenhäuser[h].id + "°";
                                    hos = hos + DATAobjects.krankenhäuser[h].name + "°";
                                    hos = hos + DATAobjects.krankenhäuser[h].xPos + "°";
                                    hos = hos + DATAobjects.krankenhäuser[h].yPos + "°";
                                    hos = hos + DATAobjects.krankenhäuser[h].info + "°";
                                    send.Add(hos);
                                }
                                send.Add(C101_Patient());
                                send.Add(C102_Einsatzmittel());
                                send.Add(C103_Einsätze());
                                send.Add(C104_MedicalCenter());
                                send.Add(C105_GISmarker());
                                send.Add(C106_Allgemein());
                                send.Add(C107_Rettungsmittel());
                                send.Add(C108_Transport());
                                send.Add(C109_Chat());
                                send.Add(C110_Einsatztagebuch());
                                send.Add(C111_Einsatzabschnitt());
                                send.Add(C112_Einsatzkräfte());
                                break;
                            }

                        // 10: << Einsatz versenden >>

                        case 10:
                            {
                                // Dvars[2] is the Einsatz id. C010_EinsatzVersenden returns an
                                // empty string when there is nothing to send, and in that case no
                                // reply entry is added.
                                int i = int.Parse(Dvars[2]);
                                string msglok = C010_EinsatzVersenden(i);
                                if (msglok != "")
                                    send.Add(msglok);
                                break;
                            }

                        // 11: << Einsatz Neu >>

                        case 11:
                            {
                                // The field layout for a new Einsatz is: 2 objekt, 3–4 x/y
                                // position, 5 street, 6 postcode, 7 town, 8 reporter, 9–14 year,
                                // month, day, hour, minute, second, and 15 info. double.Parse uses
                                // the current culture's decimal separator.
                                Einsatz ns = new Einsatz();
                                ns.objekt = Dvars[2];
                                ns.xPos = double.Parse(Dvars[3]);
                                ns.yPos = double.Parse(Dvars[4]);
                                ns.straße = Dvars[5];
                                ns.postleitzahl = Dvars[6];
                                ns.ort = Dvars[7];
                                ns.meldender = Dvars[8];
                                // An impossible date or time, such as month 13 or hour 24, throws
                                // before newEinsatz runs. The command then ends in N0003 and no
                                // Einsatz is created.
                                ns.time = new DateTime(int.Parse(Dvars[9]), int.Parse(Dvars[10]), int.Parse(Dvars[11]), int.Parse(Dvars[12]), int.Parse(Dvars[13]), int.Parse(Dvars[14]));
                                ns.info = Dvars[15];
                                // The value returned by newEinsatz is embedded in the requester's
                                // reply as "13°<value>°". The log text below uses ns.id as it
                                // stands after that call.
                                send.Add("13°" + newEinsatz(ns) + "°");
                                // The log's location text is chosen in three steps. A non-empty
                                // objekt wins. Otherwise street and town are used, but only if
                                // both are non-empty. Otherwise "k.A." is written. The reporter
                                // part is added only when meldender is non-empty. For example,
                                // objekt "", straße "S", ort "O" and an empty reporter give "Ort:
                                // S, O, Info: …".
                                if (ns.objekt != "")
                                {
                                    if (ns.meldender != "")
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: " + ns.objekt + ", Melder: " + ns.meldender + ", Info: " + ns.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: " + ns.objekt + ", Info: " + ns.info);
                                    }
                                }
                                else if (ns.straße != "" && ns.ort != "")
                                {
                                    if (ns.meldender != "")
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: " + ns.straße + ", " + ns.ort + ", Melder: " + ns.meldender + ", Info: " + ns.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: " + ns.straße + ", " + ns.ort + ", Info: " + ns.info);
                                    }
                                }
                                else
                                {
                                    if (ns.meldender != "")
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: \"k.A.\", Melder: " + ns.meldender + ", Info: " + ns.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Neuer Einsatz [Eid: " + ns.id + "] - Ort: \"k.A.\", Info: " + ns.info);
                                    }
                                }
                                // The refreshed Einsatz list is broadcast to all clients,
                                // including the requester. It goes out after the requester's own
                                // "13°" reply has been written.
                                sendAll.Add(C103_Einsätze());
                                break;
                            }

                        // 12: << Einsatz Ändern >>

                        case 12:
                            {
                                // The layout is the same as command 11 but shifted by one, because
                                // Dvars[2] is the id of the Einsatz to change; Dvars[17] adds the
                                // aktiv flag. The entry is edited where it is stored in
                                // DATAobjects.einsatz and then saved through OleDBsaveEinsatz
                                // before the log entry is written.
                                Einsatz neus = DATAobjects.einsatz.Find(Tfind => Tfind.id == int.Parse(Dvars[2]));
                                neus.objekt = Dvars[3];
                                neus.xPos = double.Parse(Dvars[4]);
                                neus.yPos = double.Parse(Dvars[5]);
                                neus.straße = Dvars[6];
                                neus.postleitzahl = Dvars[7];
                                neus.ort = Dvars[8];
                                neus.meldender = Dvars[9];
                                neus.time = new DateTime(int.Parse(Dvars[10]), int.Parse(Dvars[11]), int.Parse(Dvars[12]), int.Parse(Dvars[13]), int.Parse(Dvars[14]), int.Parse(Dvars[15]));
                                neus.info = Dvars[16];
                                // Convert.ToBoolean accepts "True" or "False" in any letter case.
                                // Any other text throws and ends in N0003, after the earlier
                                // fields have already been written into the entry but before it is
                                // saved.
                                neus.aktiv = Convert.ToBoolean(Dvars[17]);
                                OleDBsaveEinsatz(neus);
                                // This uses the same three-step location choice as command 11. The
                                // id in the log is the raw text of Dvars[2], not a re-formatted
                                // number.
                                if (neus.objekt != "")
                                {
                                    if (neus.meldender != "")
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: " + neus.objekt + ", Melder: " + neus.meldender + ", Info: " + neus.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: " + neus.objekt + ", Info: " + neus.info);
                                    }
                                }
                                else if (neus.straße != "" && neus.ort != "")
                                {
                                    if (neus.meldender != "")
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: " + neus.straße + ", " + neus.ort + ", Melder: " + neus.meldender + ", Info: " + neus.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: " + neus.straße + ", " + neus.ort + ", Info: " + neus.info);
                                    }
                                }
                                else
                                {
                                    if (neus.meldender != "")
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: \"k.A.\", Melder: " + neus.meldender + ", Info: " + neus.info);
                                    }
                                    else
                                    {
                                        AUTOETB(user, "Einsatz [Eid: " + Dvars[2] + "] geändert - Ort: \"k.A.\", Info: " + neus.info);
                                    }
                                }
                                // "27°<id>" tells every client which Einsatz changed. The full
                                // refreshed Einsatz list follows it in the same broadcast batch.
                                sendAll.Add("27°" + neus.id);
                                sendAll.Add(C103_Einsätze());
                                break;
                            }

                        // 14: << Einsatzmittel zum Einsatz hinzufügen >>

                        case 14:
                            {
                                // Fields: 2 Einsatz id, 3 unit id, 4–9 assignment time as year,
                                // month, day, hour, minute, second.
                                int einsatzID = int.Parse(Dvars[2]);
                                int einsatzmittelID = int.Parse(Dvars[3]);
                                DateTime zeit = new DateTime(int.Parse(Dvars[4]), int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]), int.Parse(Dvars[8]), int.Parse(Dvars[9]));
                                // The return value of addEMzE controls everything below. If it is
                                // false, there is no log entry, no reply and no broadcast.
                                bool added = addEMzE(einsatzID, einsatzmittelID, zeit);
                                if (added)
                                {
                                    AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == einsatzmittelID).funkruf + "\" [EMid: " + einsatzmittelID + "] wurde zum Einsatz [Eid: " + einsatzID + "] hinzugefügt");
                                    // The reply is an "11°" unit record for the unit just added:
                                    // id, typ, callsign, qualification, latest status and its time
                                    // for this Einsatz, and then the destination as type, id and
                                    // name. If no unit in einsatzmittelSAN has this id, the record
                                    // is just "11°".
                                    string emdata = "11°";
                                    for (int em = 0; em < DATAobjects.einsatzmittelSAN.Count; em++)
                                    {
                                        if (einsatzmittelID == DATAobjects.einsatzmittelSAN[em].id)
                                        {
                                            emdata = emdata + DATAobjects.einsatzmittelSAN[em].id + "°";
                                            emdata = emdata + DATAobjects.einsatzmittelSAN[em].typ + "°";
                                            emdata = emdata + DATAobjects.einsatzmittelSAN[em].funkruf + "°";
                                            emdata = emdata + DATAobjects.einsatzmittelSAN[em].qualifikation + "°";
                                            // Only statuses for this Einsatz are kept, and the
                                            // first one after sorting with StatusComparer is
                                            // reported. If the list is empty, reading the first
                                            // element throws, so the command ends in N0003 after
                                            // its log entry has already been written.
                                            List<EinsatzmittelStatus> stati = DATAobjects.einsatzmittelSAN[em].statuslist.FindAll(Tfind => Tfind.Eid == einsatzID);
                                            stati.Sort(new StatusComparer());
                                            emdata = emdata + stati[0].Status + "°";
                                            emdata = emdata + stati[0].Zeit.Year + "°" + stati[0].Zeit.Month + "°" + stati[0].Zeit.Day + "°" + stati[0].Zeit.Hour + "°" + stati[0].Zeit.Minute + "°" + stati[0].Zeit.Second + "°";
                                            string zoArt = "";
                                            string zoID = "";
                                            string zoName = "";
                                            // Every destination of the unit is scanned. If several
                                            // belong to this Einsatz, the last matching one wins
                                            // because each match overwrites the three strings.
                                            for (int z = 0; z < DATAobjects.einsatzmittelSAN[em].zielort.Count; z++)
                                            {
                                                TeamZielort zo = DATAobjects.einsatzmittelSAN[em].zielort[z];
                                                if (zo.Einsatz == einsatzID)
                                                {
                                                    // Destination type codes: 0 means a medical center
                                                    // looked up in versorgungSAN, 1 means a hospital
                                                    // looked up in krankenhäuser, and 2 means free text
                                                    // with id field -1. Any other code leaves the
                                                    // strings unchanged.
                                                    if (zo.ZOart == 0)
                                                    {
                                                        zoArt = "0°";
                                                        zoID = zo.ZOid + "°";
                                                        zoName = DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == zo.ZOid).name + "°";
                                                    }
                                                    else if (zo.ZOart == 1)
                                                    {
                                                        zoArt = "1°";
                                                        zoID = zo.ZOid + "°";
                                                        zoName = DATAobjects.krankenhäuser.Find(Tfind => Tfind.id == zo.ZOid).name + "°";
                                                    }
                                                    else if (zo.ZOart == 2)
                                                    {
                                                        zoArt = "2°";
                                                        zoID = "-1°";
                                                        zoName = zo.ZOtext + "°";
                                                    }
                                                }
                                            }
                                            // A unit with no destination for this Einsatz is
                                            // reported in the free-text form with the text "k.A.",
                                            // so the record always has the three destination
                                            // fields.
                                            if (zoID != "")
                                            {
                                                emdata = emdata + zoArt + zoID + zoName;
                                            }
                                            else
                                            {
                                                emdata = emdata + "2°-1°k.A.°";
                                            }
                                        }
                                    }
                                    // The unit record goes only to the requester, while all
                                    // clients get the refreshed unit list.
                                    send.Add(emdata);
                                    sendAll.Add(C102_Einsatzmittel());
                                }
                                break;
                            }

                        // 15: << Einsatzmittelstatus setzen >>

                        case 15:
                            {
                                // Fields: 2 Einsatz id, 3 unit id, 4 status code, 5–10 status time
                                // as year, month, day, hour, minute, second.
                                int sEid = int.Parse(Dvars[2]);
                                int sEMid = int.Parse(Dvars[3]);
                                int status = int.Parse(Dvars[4]);
                                DateTime statusZeit = new DateTime(int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]), int.Parse(Dvars[8]), int.Parse(Dvars[9]), int.Parse(Dvars[10]));
                                // Status 7 or 8 requires the unit to have a destination for this
                                // Einsatz. Without one, the status is not saved and only the
                                // requester gets "24°Eid°EMid°<time>°status°". For example, a time
                                // of 9:05:03 appears as "…°09°05°03°7°" because the format pads
                                // every part to two digits.
                                if ((DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).zielort.FindIndex(Tfind => Tfind.Einsatz == sEid) == -1) && (status == 7 || status == 8))
                                {
                                    send.Add("24°" + sEid + "°" + sEMid + "°" + statusZeit.ToString("yyyy°MM°dd°HH°mm°ss°") + status + "°");
                                }
                                else
                                {
                                    // keinPatient stays true only if no patient has an assignment
                                    // for both this Einsatz and this unit. The loop does not stop
                                    // at the first match, so every patient is checked.
                                    bool keinPatient = true;
                                    for (int p = 0; p < DATAobjects.patient.Count; p++)
                                    {
                                        if (DATAobjects.patient[p].einsatzmittel.FindIndex(Tfind => (Tfind.Eid == sEid) && (Tfind.EMid == sEMid)) != -1)
                                        {
                                            keinPatient = false;
                                        }
                                    }
                                    // Status 7 or 8 also needs a patient assigned to this unit in
                                    // this Einsatz. Otherwise the status is not saved and the
                                    // requester gets "25°" in the same layout as "24°".
                                    if (keinPatient && (status == 7 || status == 8))
                                    {
                                        send.Add("25°" + sEid + "°" + sEMid + "°" + statusZeit.ToString("yyyy°MM°dd°HH°mm°ss°") + status + "°");
                                    }
                                    else
                                    {
                                        // In every other case the status is saved first, then the
                                        // arrival handover and the log entry follow, and finally
                                        // the broadcasts.
                                        OleDBsaveRstatus(sEid, sEMid, status, statusZeit);
                                        // Only an arrival (status 8) at a destination of type 0, a
                                        // medical center, triggers a patient handover.
                                        if (status == 8)
                                        {
                                            Einsatzmittel statusEM = DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid);
                                            // This lookup always finds an entry when status is 8:
                                            // the check above sends status 7 or 8 to the "24°"
                                            // branch whenever the unit has no destination for this
                                            // Einsatz.
                                            TeamZielort EMzo = statusEM.zielort.Find(Tfind => Tfind.Einsatz == sEid);
                                            if (EMzo.ZOart == 0)
                                            {
                                                List<Patient> P = new List<Patient>();
                                                for (int p = 0; p < DATAobjects.patient.Count; p++)
                                                {
                                                    // The two nested checks together select patients
                                                    // with an assignment for both this Einsatz and this
                                                    // unit. That is the same condition used for
                                                    // keinPatient.
                                                    if (DATAobjects.patient[p].einsatzmittel.FindIndex(Tfind => Tfind.Eid == sEid) != -1)
                                                    {
                                                        if (DATAobjects.patient[p].einsatzmittel.FindAll(Tfind => Tfind.Eid == sEid).FindIndex(Tfind => Tfind.EMid == sEMid) != -1)
                                                        {
                                                            P.Add(DATAobjects.patient[p]);
                                                        }
                                                    }
                                                }
                                                if (P.Count > 0)
                                                {
                                                    // PatübergabeEMC decides whether the handover
                                                    // happened. Only when it returns true is one log
                                                    // entry written per patient and the medical center
                                                    // list broadcast.
                                                    if (PatübergabeEMC(EMzo, P))
                                                    {
                                                        for (int j = 0; j < P.Count; j++)
                                                        {
                                                            AUTOETB(user, "Das " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == EMzo.ZOid).name + " [MCid: " + EMzo.ZOid + "] hat den Patienten \"" + DATAobjects.patient.Find(Tfind => Tfind.id == P[j].id).name + ", " + DATAobjects.patient.Find(Tfind => Tfind.id == P[j].id).vorname + "\" [Pid: " + P[j].id + "] aus einem Einsatz [Eid: " + sEid + "] übernommen.");
                                                        }
                                                        sendAll.Add(C104_MedicalCenter());
                                                    }
                                                }
                                            }
                                        }
                                        // Log texts exist for status codes 0, 1, 2, 3, 4, 6, 7 and
                                        // 8. Any other code is still saved and broadcast but gets
                                        // no log entry.
                                        switch (status)
                                        {
                                            case 1:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] ist wieder frei auf Funk verfügbar [S1]");
                                                break;

                                            case 2:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] ist an seinen Standort zurückgekehrt [S2]");
                                                break;

                                            case 3:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Einsatzauftrag [Eid: " + sEid + "] angenommen [S3]");
                                                break;

                                            case 4:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Einsatzort erreicht [S4]");
                                                break;

                                            case 6:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] wurde außer Dienst genommen [S6]");
                                                break;

                                            case 7:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat mit dem Transport begonnen [S7]");
                                                break;

                                            case 8:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Zielort erreicht [S8]");
                                                break;

                                            case 0:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat einen Eigenunfall / Notfall gemeldet [S0]");
                                                break;
                                        }
                                        // "27°<Eid>" marks the changed Einsatz for all clients,
                                        // followed by the refreshed unit list.
                                        sendAll.Add("27°" + sEid);
                                        sendAll.Add(C102_Einsatzmittel());
                                    }
                                }
                                break;
                            }

                        // 16: << Zielort hinzufügen >>

                        case 16:
                            {
                                // Fields: 2 Einsatz id, 3 unit id, 4 destination type, 5 either
                                // the destination id or free text, depending on the type.
                                int zEid = int.Parse(Dvars[2]);
                                int zEMid = int.Parse(Dvars[3]);
                                int zoArt = int.Parse(Dvars[4]);
                                int zoID = -1;
                                string zoText = "k.A.";
                                // Types 0 and 1 read Dvars[5] as a numeric id. Every other type
                                // keeps id -1 and stores Dvars[5] as text, replacing the default
                                // "k.A.".
                                if (zoArt == 0 || zoArt == 1)
                                {
                                    zoID = int.Parse(Dvars[5]);
                                }
                                else
                                {
                                    zoText = Dvars[5];
                                }
                                // The destination is stored first, and then a log line is written
                                // for types 0, 1 and 2 only. No reply or broadcast is queued for
                                // this command.
                                newZOadd(zEid, zEMid, zoArt, zoID, zoText);
                                switch (zoArt)
                                {
                                    case 0:
                                        AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zEMid).funkruf + "\" [EMid: " + zEMid + "] transportiert seinen Patienten nach " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == zoID).name + " [MCid: " + zoID + "]");
                                        break;

                                    case 1:
                                        AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zEMid).funkruf + "\" [EMid: " + zEMid + "] transportiert seinen Patienten nach " + DATAobjects.krankenhäuser.Find(Tfind => Tfind.id == zoID).name);
                                        break;

                                    case 2:
                                        AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zEMid).funkruf + "\" [EMid: " + zEMid + "] transportiert seinen Patienten nach " + zoText);
                                        break;
                                }
                                break;
                            }

                        // 17: << Patient Neu im Einsatz >>

                        case 17:
                            {
                                // Fields: 2 Einsatz id, 3 name, 4 first name, 5–7 birth year,
                                // month and day, 8 sex, 9 street, 10 postcode, 11 town, 12 phone,
                                // 13 einstufung, 14 schlüssel, 15 info, 16 unit list.
                                int pEid = -1;
                                Patient pt = new Patient();
                                pEid = int.Parse(Dvars[2]);
                                pt.name = Dvars[3];
                                pt.vorname = Dvars[4];
                                pt.geburtsdatum = new DateTime(int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]));
                                pt.geschlecht = Dvars[8];
                                pt.straße = Dvars[9];
                                pt.postleitzahl = Dvars[10];
                                pt.ort = Dvars[11];
                                pt.telefon = Dvars[12];
                                pt.einstufung = int.Parse(Dvars[13]);
                                pt.schlüssel = int.Parse(Dvars[14]);
                                pt.info = Dvars[15];
                                // The literal "KEM" means no unit is assigned. Otherwise the ids
                                // are separated by '~'. For example, "4~9" adds two assignments to
                                // this Einsatz, one for unit 4 and one for unit 9.
                                if (Dvars[16] != "KEM")
                                {
                                    string[] emIDs = Dvars[16].Split('~');
                                    for (int e = 0; e < emIDs.Count(); e++)
                                    {
                                        PatientEinsatzmittel pem = new PatientEinsatzmittel();
                                        pem.Eid = pEid;
                                        pem.EMid = Convert.ToInt32(emIDs[e]);
                                        pt.einsatzmittel.Add(pem);
                                    }
                                }
                                // Kind 0 ties the new patient to an Einsatz. A result of -1 ends
                                // the command quietly, with no log entry, no reply and no
                                // broadcast.
                                pt.id = newPatient(0, pEid, pt);
                                if (pt.id == -1)
                                {
                                    break;
                                }
                                AUTOETB(user, "Ein neuer Patient [Pid: " + pt.id + "] wurde angelegt - Name: " + pt.vorname + " " + pt.name + ", Geburtsdatum: " + pt.geburtsdatum.ToString("dd.MM.yyyy"));
                                // The requester gets a one-line "12°" patient summary: id, name,
                                // first name, schlüssel, status, and a column of callsigns for the
                                // units assigned in this Einsatz.
                                string pMelement = "12°";
                                pMelement = pMelement + pt.id + "°";
                                pMelement = pMelement + pt.name + "°";
                                pMelement = pMelement + pt.vorname + "°";
                                pMelement = pMelement + pt.schlüssel + "°";
                                pMelement = pMelement + pt.status + "°";
                                List<PatientEinsatzmittel> zuweisung = pt.einsatzmittel.FindAll(Tfind => Tfind.Eid == pEid);
                                // The callsign column has three forms. With no assignment it reads
                                // "keine Zuweisung". With one to four units, all callsigns are
                                // joined by newlines. With five or more, only the first three are
                                // shown, followed by "...".
                                if (zuweisung.Count == 0)
                                {
                                    pMelement = pMelement + "keine Zuweisung°";
                                }
                                else if (zuweisung.Count <= 4)
                                {
                                    // Every callsign except the last is followed by a newline, and
                                    // the last one closes the field. For example, units A and B
                                    // give "A\nB°", and five units give "A\nB\nC\n...°".
                                    for (int z = 0; z < zuweisung.Count - 1; z++)
                                    {
                                        pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                    }
                                    pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[zuweisung.Count - 1].EMid).funkruf + "°";
                                }
                                else
                                {
                                    for (int z = 0; z < 3; z++)
                                    {
                                        pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                    }
                                    pMelement = pMelement + "...°";
                                }
                                send.Add(pMelement);
                                sendAll.Add(C101_Patient());
                                break;
                            }

                        // 18: << Patient laden >>

                        case 18:
                            {
                                // Fields: 2 patient id, 3 Einsatz id used to pick the unit
                                // assignments. An Einsatz id of -1 asks for the patient without
                                // any Einsatz context.
                                int pPid = int.Parse(Dvars[2]);
                                int pEid = int.Parse(Dvars[3]);
                                // The outer try catches everything in this command, so an unknown
                                // patient gives no reply and no N0003 report.
                                try
                                {
                                    Patient pd = DATAobjects.patient.Find(Tfind => Tfind.id == pPid);
                                    string pdata = "15°";
                                    pdata = pdata + pd.id + "°";
                                    pdata = pdata + pd.name + "°";
                                    pdata = pdata + pd.vorname + "°";
                                    // The birth date becomes three '°' fields, each padded to a
                                    // fixed width, e.g. month 3 is sent as "03".
                                    pdata = pdata + pd.geburtsdatum.ToString("yyyy°MM°dd°");
                                    pdata = pdata + pd.geschlecht + "°";
                                    pdata = pdata + pd.straße + "°";
                                    pdata = pdata + pd.postleitzahl + "°";
                                    pdata = pdata + pd.ort + "°";
                                    pdata = pdata + pd.telefon + "°";
                                    pdata = pdata + pd.einstufung + "°";
                                    pdata = pdata + pd.schlüssel + "°";
                                    pdata = pdata + pd.info + "°";
                                    // The "15°" record ends with the units assigned to this
                                    // patient in the given Einsatz, joined by " / ".
                                    List<PatientEinsatzmittel> zwEM = pd.einsatzmittel.FindAll(Tfind => Tfind.Eid == pEid);
                                    if (zwEM.Count != 0)
                                    {
                                        string emListe = "";
                                        for (int z = 0; z < zwEM.Count; z++)
                                        {
                                            // If looking up a callsign fails, the list stops there
                                            // and keeps the names collected so far, including the
                                            // separator written after the previous name.
                                            try
                                            {
                                                if (z < zwEM.Count - 1)
                                                {
                                                    emListe = emListe + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zwEM[z].EMid).funkruf + " / ";
                                                }
                                                else
                                                {
                                                    emListe = emListe + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zwEM[z].EMid).funkruf;
                                                }
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                        pdata = pdata + emListe + "°";
                                    }
                                    else if (pEid == -1)
                                    {
                                        pdata = pdata + "°";
                                    }
                                    else
                                    {
                                        pdata = pdata + "keine Einsatzmittel zugewiesen°";
                                    }
                                    send.Add(pdata);
                                }
                                catch
                                {
                                }
                                break;
                            }

                        // 19: << Patient speichern >>

                        case 19:
                            {
                                // The patient is rebuilt from fields 2–15, in the same order as
                                // command 17 but with the patient id first. The einsatzmittel list
                                // of this new object is not filled here, and savePatient receives
                                // it as it is.
                                Patient pt = new Patient();
                                pt.id = int.Parse(Dvars[2]);
                                pt.name = Dvars[3];
                                pt.vorname = Dvars[4];
                                pt.geburtsdatum = new DateTime(int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]));
                                pt.geschlecht = Dvars[8];
                                pt.straße = Dvars[9];
                                pt.postleitzahl = Dvars[10];
                                pt.ort = Dvars[11];
                                pt.telefon = Dvars[12];
                                pt.einstufung = int.Parse(Dvars[13]);
                                pt.schlüssel = int.Parse(Dvars[14]);
                                pt.info = Dvars[15];
                                savePatient(pt);
                                AUTOETB(user, "Die Daten von Patient [Pid: " + pt.id + "] wurden bearbeitet - Name: " + pt.vorname + " " + pt.name + ", Geburtsdatum: " + pt.geburtsdatum.ToString("dd.MM.yyyy"));
                                // A patient edit can change what the patient, unit and medical
                                // center views show, so all three lists are broadcast.
                                sendAll.Add(C101_Patient());
                                sendAll.Add(C102_Einsatzmittel());
                                sendAll.Add(C104_MedicalCenter());
                                break;
                            }

                        // 20: << Einsatzmittel und Versorgung laden >>

                        case 20:
                            // Command 20 sends the current unit and medical center lists only to
                            // the requester.
                            send.Add(C102_Einsatzmittel());
                            send.Add(C104_MedicalCenter());
                            break;

                        // 28: << Einsatzmittel dem Patienten zuweisen >>

                        case 28:
                            {
                                // Fields: 2 Einsatz id, 3 patient id, 4 either "KEM" or unit ids
                                // separated by '~'.
                                List<int> EMids = new List<int>();
                                int zEid = int.Parse(Dvars[2]);
                                int zPid = int.Parse(Dvars[3]);
                                // With "KEM", no assignment and no log entry are made, but the
                                // unit list is still broadcast.
                                if (Dvars[4] != "KEM")
                                {
                                    string[] emIDs = Dvars[4].Split('~');
                                    for (int e = 0; e < emIDs.Count(); e++)
                                    {
                                        EMids.Add(int.Parse(emIDs[e]));
                                    }
                                    string etbText = "Der Patient [Pid: " + zPid + "] wird von ";
                                    // aktEMzuweis receives the full id list before the log text is
                                    // built. The text lists every unit as "callsign [EMid: n]",
                                    // separated by commas, and ends with "versorgt".
                                    aktEMzuweis(zEid, zPid, EMids);
                                    for (int i = 0; i < EMids.Count - 1; i++)
                                    {
                                        etbText = etbText + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == EMids[i]).funkruf + " [EMid: " + EMids[i] + "], ";
                                    }
                                    etbText = etbText + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == EMids[EMids.Count - 1]).funkruf + " [EMid: " + EMids[EMids.Count - 1] + "] versorgt";
                                    AUTOETB(user, etbText);
                                }
                                sendAll.Add(C102_Einsatzmittel());
                                break;
                            }

                        // 29: << aktuellen Einsatz des Einsatzmittels laden >>

                        case 29:
                            {
                                int Tid = int.Parse(Dvars[2]);
                                // aktEinsatz is the unit's current Einsatz id. Only values above 0
                                // produce a reply; 0 or a negative value gives the requester
                                // nothing.
                                int EinsatzID = DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == Tid).aktEinsatz;
                                if (EinsatzID > 0)
                                {
                                    // einsatzM guards DATAobjects.einsatz while it is scanned. It
                                    // is always taken after NetworkMutex and released before
                                    // leaving this block.
                                    DATAobjects.einsatzM.WaitOne();
                                    for (int e = 0; e < DATAobjects.einsatz.Count; e++)
                                    {
                                        Einsatz eins = DATAobjects.einsatz[e];
                                        if (eins.id == EinsatzID)
                                        {
                                            // "10°" Einsatz record: id, status, objekt, x, y,
                                            // street, postcode, town, reporter, six time fields,
                                            // info, and the aktiv flag written as "True" or
                                            // "False".
                                            string edata = "10°";
                                            edata = edata + eins.id + "°";
                                            edata = edata + eins.status + "°";
                                            edata = edata + eins.objekt + "°";
                                            edata = edata + eins.xPos + "°";
                                            edata = edata + eins.yPos + "°";
                                            edata = edata + eins.straße + "°";
                                            edata = edata + eins.postleitzahl + "°";
                                            edata = edata + eins.ort + "°";
                                            edata = edata + eins.meldender + "°";
                                            edata = edata + eins.time.Year + "°" + eins.time.Month + "°" + eins.time.Day + "°" + eins.time.Hour + "°" + eins.time.Minute + "°" + eins.time.Second + "°";
                                            edata = edata + eins.info + "°";
                                            edata = edata + eins.aktiv + "°";
                                            send.Add(edata);
                                            // One "11°" unit record is added for each unit id in
                                            // the Einsatz, built the same way as in command 14.
                                            // The "10°" record is always queued before them.
                                            for (int em = 0; em < eins.einsatzmittel.Count; em++)
                                            {
                                                edata = "11°";
                                                for (int k = 0; k < DATAobjects.einsatzmittelSAN.Count; k++)
                                                {
                                                    if (eins.einsatzmittel[em] == DATAobjects.einsatzmittelSAN[k].id)
                                                    {
                                                        edata = edata + DATAobjects.einsatzmittelSAN[k].id + "°";
                                                        edata = edata + DATAobjects.einsatzmittelSAN[k].typ + "°";
                                                        edata = edata + DATAobjects.einsatzmittelSAN[k].funkruf + "°";
                                                        edata = edata + DATAobjects.einsatzmittelSAN[k].qualifikation + "°";
                                                        List<EinsatzmittelStatus> stati = DATAobjects.einsatzmittelSAN[k].statuslist.FindAll(Tfind => Tfind.Eid == EinsatzID);
                                                        stati.Sort(new StatusComparer());
                                                        edata = edata + stati[0].Status + "°";
                                                        edata = edata + stati[0].Zeit.Year + "°" + stati[0].Zeit.Month + "°" + stati[0].Zeit.Day + "°" + stati[0].Zeit.Hour + "°" + stati[0].Zeit.Minute + "°" + stati[0].Zeit.Second + "°";
                                                        string zoArt = "";
                                                        string zoID = "";
                                                        string zoName = "";
                                                        for (int z = 0; z < DATAobjects.einsatzmittelSAN[k].zielort.Count; z++)
                                                        {
                                                            TeamZielort zo = DATAobjects.einsatzmittelSAN[k].zielort[z];
                                                            if (zo.Einsatz == eins.id)
                                                            {
                                                                if (zo.ZOart == 0)
                                                                {
                                                                    zoArt = "0°";
                                                                    zoID = zo.ZOid + "°";
                                                                    zoName = DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == zo.ZOid).name + "°";
                                                                }
                                                                else if (zo.ZOart == 1)
                                                                {
                                                                    zoArt = "1°";
                                                                    zoID = zo.ZOid + "°";
                                                                    zoName = DATAobjects.krankenhäuser.Find(Tfind => Tfind.id == zo.ZOid).name + "°";
                                                                }
                                                                else if (zo.ZOart == 2)
                                                                {
                                                                    zoArt = "2°";
                                                                    zoID = "-1°";
                                                                    zoName = zo.ZOtext + "°";
                                                                }
                                                            }
                                                        }
                                                        if (zoID != "")
                                                        {
                                                            edata = edata + zoArt + zoID + zoName;
                                                        }
                                                        else
                                                        {
                                                            edata = edata + "2°-1°k.A.°";
                                                        }
                                                    }
                                                }
                                                send.Add(edata);
                                            }
                                            // One "12°" patient summary is added for each patient
                                            // of the Einsatz, using the same callsign column rules
                                            // as command 17.
                                            for (int pa = 0; pa < eins.patienten.Count; pa++)
                                            {
                                                edata = "12°";
                                                for (int p = 0; p < DATAobjects.patient.Count; p++)
                                                {
                                                    if (eins.patienten[pa] == DATAobjects.patient[p].id)
                                                    {
                                                        edata = edata + DATAobjects.patient[p].id + "°";
                                                        edata = edata + DATAobjects.patient[p].name + "°";
                                                        edata = edata + DATAobjects.patient[p].vorname + "°";
                                                        edata = edata + DATAobjects.patient[p].schlüssel + "°";
                                                        edata = edata + DATAobjects.patient[p].status + "°";
                                                        List<PatientEinsatzmittel> zuweisung = DATAobjects.patient[p].einsatzmittel.FindAll(Tfind => Tfind.Eid == EinsatzID);
                                                        if (zuweisung.Count == 0)
                                                        {
                                                            edata = edata + "keine Zuweisung°";
                                                        }
                                                        else if (zuweisung.Count <= 4)
                                                        {
                                                            for (int z = 0; z < zuweisung.Count - 1; z++)
                                                            {
                                                                edata = edata + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                                            }
                                                            edata = edata + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[zuweisung.Count - 1].EMid).funkruf + "°";
                                                        }
                                                        else
                                                        {
                                                            for (int z = 0; z < 3; z++)
                                                            {
                                                                edata = edata + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                                            }
                                                            edata = edata + "...°";
                                                        }
                                                    }
                                                }
                                                send.Add(edata);
                                            }
                                        }
                                    }
                                    DATAobjects.einsatzM.ReleaseMutex();
                                }
                                break;
                            }

                        // 30: << Einsatzmittelstatus im aktuellen Einsatz setzen >>

                        case 30:
                            {
                                // This works like command 15, but the Einsatz is not sent by the
                                // client. It is taken from the unit's aktEinsatz, and the status
                                // time moves to fields 4–9.
                                int sEMid = int.Parse(Dvars[2]);
                                int status = int.Parse(Dvars[3]);
                                int sEid = DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).aktEinsatz;
                                DateTime statusZeit = new DateTime(int.Parse(Dvars[4]), int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]), int.Parse(Dvars[8]), int.Parse(Dvars[9]));
                                if ((DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).zielort.FindIndex(Tfind => Tfind.Einsatz == sEid) == -1) && (status == 7 || status == 8))
                                {
                                    send.Add("24°" + sEid + "°" + sEMid + "°" + statusZeit.ToString("yyyy°MM°dd°HH°mm°ss°") + status + "°");
                                }
                                else
                                {
                                    bool keinPatient = true;
                                    for (int p = 0; p < DATAobjects.patient.Count; p++)
                                    {
                                        if (DATAobjects.patient[p].einsatzmittel.FindIndex(Tfind => (Tfind.Eid == sEid) && (Tfind.EMid == sEMid)) != -1)
                                        {
                                            keinPatient = false;
                                        }
                                    }
                                    // When a transport or arrival status has no assigned patient,
                                    // the requester first gets one "26°id°name°first name°flag"
                                    // entry per patient of the Einsatz, and then the "25°" notice.
                                    // Only the first patient's entry has flag 1; all others have
                                    // 0.
                                    if (keinPatient && (status == 7 || status == 8))
                                    {
                                        Einsatz E = DATAobjects.einsatz.Find(Tfind => Tfind.id == sEid);
                                        for (int i = 0; i < E.patienten.Count; i++)
                                        {
                                            Patient ptE = DATAobjects.patient.Find(Tfind => Tfind.id == E.patienten[i]);
                                            if (i == 0)
                                            {
                                                send.Add("26°" + ptE.id + "°" + ptE.name + "°" + ptE.vorname + "°1");
                                            }
                                            else
                                            {
                                                send.Add("26°" + ptE.id + "°" + ptE.name + "°" + ptE.vorname + "°0");
                                            }
                                        }
                                        send.Add("25°" + sEid + "°" + sEMid + "°" + statusZeit.ToString("yyyy°MM°dd°HH°mm°ss°") + status + "°");
                                    }
                                    else
                                    {
                                        // From here on the handling matches command 15: save,
                                        // handover on arrival at a medical center, status log
                                        // entry, then "27°" and the unit list to all clients.
                                        OleDBsaveRstatus(sEid, sEMid, status, statusZeit);
                                        if (status == 8)
                                        {
                                            Einsatzmittel statusEM = DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid);
                                            TeamZielort EMzo = statusEM.zielort.Find(Tfind => Tfind.Einsatz == sEid);
                                            if (EMzo.ZOart == 0)
                                            {
                                                List<Patient> P = new List<Patient>();
                                                for (int p = 0; p < DATAobjects.patient.Count; p++)
                                                {
                                                    if (DATAobjects.patient[p].einsatzmittel.FindIndex(Tfind => Tfind.Eid == sEid) != -1)
                                                    {
                                                        if (DATAobjects.patient[p].einsatzmittel.FindAll(Tfind => Tfind.Eid == sEid).FindIndex(Tfind => Tfind.EMid == sEMid) != -1)
                                                        {
                                                            P.Add(DATAobjects.patient[p]);
                                                        }
                                                    }
                                                }
                                                if (P.Count > 0)
                                                {
                                                    if (PatübergabeEMC(EMzo, P))
                                                    {
                                                        for (int j = 0; j < P.Count; j++)
                                                        {
                                                            AUTOETB(user, "Das " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == EMzo.ZOid).name + " [MCid: " + EMzo.ZOid + "] hat den Patienten \"" + DATAobjects.patient.Find(Tfind => Tfind.id == P[j].id).name + ", " + DATAobjects.patient.Find(Tfind => Tfind.id == P[j].id).vorname + "\" [Pid: " + P[j].id + "] aus einem Einsatz [Eid: " + sEid + "] übernommen.");
                                                        }
                                                        sendAll.Add(C104_MedicalCenter());
                                                    }
                                                }
                                            }
                                        }
                                        switch (status)
                                        {
                                            case 1:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] ist wieder frei auf Funk verfügbar [S1]");
                                                break;

                                            case 2:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] ist an seinen Standort zurückgekehrt [S2]");
                                                break;

                                            case 3:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Einsatzauftrag [Eid: " + sEid + "] angenommen [S3]");
                                                break;

                                            case 4:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Einsatzort erreicht [S4]");
                                                break;

                                            case 6:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] wurde außer Dienst genommen [S6]");
                                                break;

                                            case 7:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat mit dem Transport begonnen [S7]");
                                                break;

                                            case 8:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat den Zielort erreicht [S8]");
                                                break;

                                            case 0:
                                                AUTOETB(user, "Das Einsatzmittel \"" + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == sEMid).funkruf + "\" [EMid: " + sEMid + "] hat einen Eigenunfall / Notfall gemeldet [S0]");
                                                break;
                                        }
                                        sendAll.Add("27°" + sEid);
                                        sendAll.Add(C102_Einsatzmittel());
                                    }
                                }
                                break;
                            }

                        // 31: << bekannten Patienten zum Einsatz hinzufügen >>

                        case 31:
                            {
                                // bekPatient adds an existing patient to an Einsatz with an empty
                                // unit assignment list. Only when it returns true are the log
                                // entry and the requester's "12°" summary produced.
                                int bEid = int.Parse(Dvars[2]);
                                int bPid = int.Parse(Dvars[3]);
                                if (bekPatient(bEid, bPid, new List<PatientEinsatzmittel>()))
                                {
                                    Patient up = DATAobjects.patient.Find(Tfind => Tfind.id == bPid);
                                    string pMelement = "12°";
                                    pMelement = pMelement + up.id + "°";
                                    pMelement = pMelement + up.name + "°";
                                    pMelement = pMelement + up.vorname + "°";
                                    pMelement = pMelement + up.schlüssel + "°";
                                    pMelement = pMelement + up.status + "°";
                                    List<PatientEinsatzmittel> zuweisung = up.einsatzmittel.FindAll(Tfind => Tfind.Eid == bEid);
                                    if (zuweisung.Count == 0)
                                    {
                                        pMelement = pMelement + "keine Zuweisung°";
                                    }
                                    else if (zuweisung.Count <= 4)
                                    {
                                        for (int z = 0; z < zuweisung.Count - 1; z++)
                                        {
                                            pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                        }
                                        pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[zuweisung.Count - 1].EMid).funkruf + "°";
                                    }
                                    else
                                    {
                                        for (int z = 0; z < 3; z++)
                                        {
                                            pMelement = pMelement + DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == zuweisung[z].EMid).funkruf + "\n";
                                        }
                                        pMelement = pMelement + "...°";
                                    }
                                    // The summary uses the patient as stored after bekPatient, so
                                    // any assignments the patient already has for this Einsatz
                                    // appear in the callsign column.
                                    AUTOETB(user, "Der Patient \"" + up.name + ", " + up.vorname + "\" [Pid: " + up.id + "] wurde zum Einsatz [Eid: " + bEid + "] hinzugefügt");
                                    send.Add(pMelement);
                                }
                                break;
                            }

                        // 32: << Patient Neu in Versorgung >>

                        case 32:
                            {
                                // Same patient fields as command 17, but Dvars[2] is a medical
                                // center id and kind 1 is passed to newPatient. There is no unit
                                // list field.
                                int MCid = -1;
                                Patient pt = new Patient();
                                MCid = int.Parse(Dvars[2]);
                                pt.name = Dvars[3];
                                pt.vorname = Dvars[4];
                                pt.geburtsdatum = new DateTime(int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]));
                                pt.geschlecht = Dvars[8];
                                pt.straße = Dvars[9];
                                pt.postleitzahl = Dvars[10];
                                pt.ort = Dvars[11];
                                pt.telefon = Dvars[12];
                                pt.einstufung = int.Parse(Dvars[13]);
                                pt.schlüssel = int.Parse(Dvars[14]);
                                pt.info = Dvars[15];
                                pt.id = newPatient(1, MCid, pt);
                                if (pt.id == -1)
                                {
                                    break;
                                }
                                // The log line names the medical center by looking up
                                // versorgungSAN with the id from the message.
                                AUTOETB(user, "Das " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == MCid).name + " [MCid: " + MCid + "] hat den Patienten \"" + pt.name + ", " + pt.vorname + "\" [Pid: " + pt.id + "] aufgenommen");
                                sendAll.Add(C101_Patient());
                                sendAll.Add(C104_MedicalCenter());
                                break;
                            }

                        // 33: << bekannten Patienten in Versorgung aufnehmen >>

                        case 33:
                            {
                                int MCid = int.Parse(Dvars[2]);
                                int mPid = int.Parse(Dvars[3]);
                                // bekPatientMC decides whether an existing patient is taken in.
                                // Only when it returns true are the log entry and the medical
                                // center broadcast produced.
                                if (bekPatientMC(MCid, mPid))
                                {
                                    AUTOETB(user, "Das " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == MCid).name + " [MCid: " + MCid + "] hat den Patienten \"" + DATAobjects.patient.Find(Tfind => Tfind.id == mPid).name + ", " + DATAobjects.patient.Find(Tfind => Tfind.id == mPid).vorname + "\" [Pid: " + mPid + "] aufgenommen");
                                    sendAll.Add(C104_MedicalCenter());
                                }
                                break;
                            }

                        // 34: << Patient aus Versorgung entlassen >>

                        case 34:
                            {
                                int MCid = int.Parse(Dvars[2]);
                                int mPid = int.Parse(Dvars[3]);
                                // entlassenMC decides whether the discharge happened. The log
                                // entry reads the patient's and the medical center's names after
                                // that call.
                                if (entlassenMC(MCid, mPid))
                                {
                                    AUTOETB(user, "Der Patient \"" + DATAobjects.patient.Find(Tfind => Tfind.id == mPid).name + ", " + DATAobjects.patient.Find(Tfind => Tfind.id == mPid).vorname + "\" [Pid: " + mPid + "] wurde aus dem " + DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == MCid).name + " [MCid: " + MCid + "] entlassen");
                                    sendAll.Add(C104_MedicalCenter());
                                }
                                break;
                            }

                        // 35: << Einsatztagebuch laden >>

                        case 35:
                            {
                                // Command 35 sends the requester one "20°" entry per log book
                                // record: id, six time fields, the automatic flag, author name,
                                // event and remark.
                                for (int i = 0; i < DATAobjects.ETB.Count; i++)
                                {
                                    string etbdata = "20°";
                                    etbdata = etbdata + DATAobjects.ETB[i].id + "°";
                                    etbdata = etbdata + DATAobjects.ETB[i].zeit.ToString("yyyy°MM°dd°HH°mm°ss°");
                                    etbdata = etbdata + DATAobjects.ETB[i].autoeintrag + "°";
                                    // The author is stored as a user id and sent as a name. If no
                                    // user has that id, the lookup throws, and the entries queued
                                    // so far are still sent.
                                    etbdata = etbdata + users.Find(Tfind => Tfind.id == DATAobjects.ETB[i].verfasser).name + "°";
                                    etbdata = etbdata + DATAobjects.ETB[i].ereignis + "°";
                                    etbdata = etbdata + DATAobjects.ETB[i].bemerkung + "°";
                                    send.Add(etbdata);
                                }
                                break;
                            }

                        // 36: << Chat >>

                        case 36:
                            {
                                // The chat entry starts with uID, the connection id, not the
                                // logged-in user id. It then copies fields 2–6 unchanged and is
                                // broadcast to all clients, the sender included.
                                string chat = "109°" + uID + "°";
                                chat = chat + Dvars[2] + "°" + Dvars[3] + "°" + Dvars[4] + "°";
                                chat = chat + Dvars[5] + "°" + Dvars[6] + "°";
                                // Only the time of day is kept: the date part is fixed at 1
                                // January of year 1, and the hour, minute and second come from
                                // fields 2–4.
                                DATAobjects.Chat.Add(new Nachricht(uID, new DateTime(1, 1, 1, int.Parse(Dvars[2]), int.Parse(Dvars[3]), int.Parse(Dvars[4])), Dvars[5], Dvars[6]));
                                sendAll.Add(chat);
                                break;
                            }

                        // 37: << GISmarker hinzufügen >>

                        case 37:
                            {
                                GISmarker gissmarker = new GISmarker();
                                // Both coordinates are parsed with the current culture, and the
                                // broadcast record writes them back with ToString() in the same
                                // culture.
                                gissmarker.pos.Lat = Convert.ToDouble(Dvars[2]);
                                gissmarker.pos.Lng = Convert.ToDouble(Dvars[3]);
                                gissmarker.kategorie = Convert.ToInt32(Dvars[4]);
                                gissmarker.text = Dvars[5];
                                gissmarker.verfasser = Dvars[6];
                                // The id returned by newGISmarker is used in the "21°" broadcast:
                                // id, latitude, longitude, category, text and author.
                                gissmarker.id = newGISmarker(gissmarker);
                                string GISmarkerNachricht = "21°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.id.ToString() + "°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.pos.Lat.ToString() + "°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.pos.Lng.ToString() + "°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.kategorie.ToString() + "°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.text + "°";
                                GISmarkerNachricht = GISmarkerNachricht + gissmarker.verfasser + "°";
                                sendAll.Add(GISmarkerNachricht);
                                break;
                            }

                        // 38: << ETBeintrag hinzufügen >>

                        case 38:
                            {
                                // A manual log book entry: time from fields 2–7, author name in
                                // field 8, event in field 9, remark in field 10. The automatic
                                // flag is set to false.
                                Einsatztagebuch etbeintragnew = new Einsatztagebuch();
                                etbeintragnew.autoeintrag = false;
                                etbeintragnew.zeit = new DateTime(Convert.ToInt32(Dvars[2]), Convert.ToInt32(Dvars[3]), Convert.ToInt32(Dvars[4]), Convert.ToInt32(Dvars[5]), Convert.ToInt32(Dvars[6]), Convert.ToInt32(Dvars[7]));
                                // The author is found by name among users. An unknown name throws,
                                // and the entry is not stored.
                                etbeintragnew.verfasser = users.Find(o => o.name == Dvars[8]).id;
                                etbeintragnew.ereignis = Dvars[9];
                                etbeintragnew.bemerkung = Dvars[10];
                                etbeintragnew.id = newManETBeintrag(etbeintragnew);
                                sendAll.Add(C110_Einsatztagebuch());
                                break;
                            }

                        // 39: << ETBeintrag ändern >>

                        case 39:
                            {
                                // Only the id and the remark are set on the object passed to
                                // chgETBeintrag; the event, time and author fields stay at their
                                // defaults here.
                                Einsatztagebuch etbeintrag = new Einsatztagebuch();
                                etbeintrag.id = Convert.ToInt32(Dvars[2]);
                                etbeintrag.bemerkung = Dvars[3];
                                chgETBeintrag(etbeintrag);
                                sendAll.Add(C110_Einsatztagebuch());
                                break;
                            }

                        // 40: << Einsatzlokalisation setzen >>

                        case 40:
                            {
                                // Fields: 2 Einsatz id, 3 latitude, 4 longitude.
                                int posEid = Convert.ToInt32(Dvars[2]);
                                double lat = Convert.ToDouble(Dvars[3]);
                                double lng = Convert.ToDouble(Dvars[4]);
                                chgEinsatzPos(posEid, lat, lng);
                                // The log entry shows both coordinates with seven decimals; for
                                // example, 52.5 is written as "52.5000000".
                                AUTOETB(user, "Die Lokalisation des Einsatzes [Eid: " + posEid + "] wurde auf N " + lat.ToString("0.0000000") + ", E " + lng.ToString("0.0000000") + " festgelegt");
                                sendAll.Add(C103_Einsätze());
                                break;
                            }

                        // 53: << Patient für Transport laden >>

                        case 53:
                            {
                                // "22°" transport view of a patient: id, name, first name, birth
                                // date as three fields, schlüssel and info. Command 69 builds the
                                // same fields under the prefix "30°".
                                int tPid = Convert.ToInt32(Dvars[2]);
                                Patient tp = DATAobjects.patient.Find(Tfind => Tfind.id == tPid);
                                string tpdata = "22°";
                                tpdata = tpdata + tp.id + "°";
                                tpdata = tpdata + tp.name + "°";
                                tpdata = tpdata + tp.vorname + "°";
                                tpdata = tpdata + tp.geburtsdatum.ToString("yyyy°MM°dd°");
                                tpdata = tpdata + tp.schlüssel + "°";
                                tpdata = tpdata + tp.info + "°";
                                send.Add(tpdata);
                                break;
                            }

                        // 54: << Kliniktransport anfordern >>

                        case 54:
                            {
                                // A clinic transport request is created with typ 1 and status 1.
                                // Fields: 2 patient, 3 medical center, 4 destination id, 5
                                // destination-info flag, 6–12 flags for SoSi and for the vehicle
                                // kinds. Every flag must be "True" or "False".
                                Transport et = new Transport();
                                et.typ = 1;
                                et.status = 1;
                                et.Pid = Convert.ToInt32(Dvars[2]);
                                et.MCid = Convert.ToInt32(Dvars[3]);
                                et.ZOid = Convert.ToInt32(Dvars[4]);
                                et.ZOtext = "";
                                et.ZOinfo = Convert.ToBoolean(Dvars[5]);
                                et.SoSi = Convert.ToBoolean(Dvars[6]);
                                et.RTH = Convert.ToBoolean(Dvars[7]);
                                et.NAW = Convert.ToBoolean(Dvars[8]);
                                et.NEF = Convert.ToBoolean(Dvars[9]);
                                et.RTW = Convert.ToBoolean(Dvars[10]);
                                et.KTW = Convert.ToBoolean(Dvars[11]);
                                et.Taxi = Convert.ToBoolean(Dvars[12]);
                                // newTransport returns the transport id, which is stored in Tid
                                // and shown in the log. The broadcast ends with a bare "23°" after
                                // the refreshed medical center and transport lists.
                                et.Tid = newTransport(et);
                                Patient tp = DATAobjects.patient.Find(Tfind => Tfind.id == et.Pid);
                                AUTOETB(user, "Ein Kliniktransport [Tid: " + et.Tid + "] für " + tp.name + ", " + tp.vorname + " [Pid: " + tp.id + "] wurde angefordert.");
                                sendAll.Add(C104_MedicalCenter());
                                sendAll.Add(C108_Transport());
                                sendAll.Add("23°");
                                break;
                            }

                        // 55: << Patient zu Einsatzmittel >>

                        case 55:
                            {
                                // The three fields are passed to PatZuEM in a different order: the
                                // third field goes first, followed by the first and the second.
                                int zp1 = Convert.ToInt32(Dvars[2]);
                                int zp2 = Convert.ToInt32(Dvars[3]);
                                int zp3 = Convert.ToInt32(Dvars[4]);
                                PatZuEM(zp3, zp1, zp2);
                                break;
                            }

                        // 56: << Patient Neu >>

                        case 56:
                            {
                                // This works like command 17, with the same fields and the same
                                // "KEM" / '~' unit list. It only logs and broadcasts the patient
                                // list; the requester gets no "12°" summary.
                                int pEid = -1;
                                Patient pt = new Patient();
                                pEid = int.Parse(Dvars[2]);
                                pt.name = Dvars[3];
                                pt.vorname = Dvars[4];
                                pt.geburtsdatum = new DateTime(int.Parse(Dvars[5]), int.Parse(Dvars[6]), int.Parse(Dvars[7]));
                                pt.geschlecht = Dvars[8];
                                pt.straße = Dvars[9];
                                pt.postleitzahl = Dvars[10];
                                pt.ort = Dvars[11];
                                pt.telefon = Dvars[12];
                                pt.einstufung = int.Parse(Dvars[13]);
                                pt.schlüssel = int.Parse(Dvars[14]);
                                pt.info = Dvars[15];
                                if (Dvars[16] != "KEM")
                                {
                                    string[] emIDs = Dvars[16].Split('~');
                                    for (int e = 0; e < emIDs.Count(); e++)
                                    {
                                        PatientEinsatzmittel pem = new PatientEinsatzmittel();
                                        pem.Eid = pEid;
                                        pem.EMid = Convert.ToInt32(emIDs[e]);
                                        pt.einsatzmittel.Add(pem);
                                    }
                                }
                                pt.id = newPatient(0, pEid, pt);
                                if (pt.id == -1)
                                {
                                    break;
                                }
                                AUTOETB(user, "Ein neuer Patient [Pid: " + pt.id + "] wurde angelegt - Name: " + pt.vorname + " " + pt.name + ", Geburtsdatum: " + pt.geburtsdatum.ToString("dd.MM.yyyy"));
                                sendAll.Add(C101_Patient());
                                break;
                            }

                        // 57: << Transport laden >>

                        case 57:
                            {
                                // Command 57 looks up the transport by Tid and its patient by the
                                // transport's Pid, then returns one "28°" record to the requester.
                                int Tid = int.Parse(Dvars[2]);
                                Transport tr = DATAobjects.Transportanforderung.Find(Tfind => Tfind.Tid == Tid);
                                Patient tp = DATAobjects.patient.Find(Tfind => Tfind.id == tr.Pid);
                                string trdata = "28°";
                                trdata = trdata + tr.Tid + "°";
                                trdata = trdata + tr.typ + "°";
                                trdata = trdata + tr.status + "°";
                                trdata = trdata + tp.id + "°";
                                trdata = trdata + tp.name + "°";
                                trdata = trdata + tp.vorname + "°";
                                // The birth date format has no trailing separator, so one is
                                // appended separately; the field layout matches the other patient
                                // records.
                                trdata = trdata + tp.geburtsdatum.ToString("yyyy°MM°dd") + "°";
                                trdata = trdata + tp.schlüssel + "°";
                                trdata = trdata + tp.info + "°";
                                trdata = trdata + tr.MCid + "°";
                                trdata = trdata + tr.ZOid + "°";
                                trdata = trdata + tr.ZOtext + "°";
                                trdata = trdata + tr.ZOinfo + "°";
                                trdata = trdata + tr.SoSi + "°";
                                trdata = trdata + tr.RTH + "°";
                                trdata = trdata + tr.RTHid + "°";
                                trdata = trdata + tr.NAW + "°";
                                trdata = trdata + tr.NAWid + "°";
                                trdata = trdata + tr.NEF + "°";
                                trdata = trdata + tr.NEFid + "°";
                                trdata = trdata + tr.RTW + "°";
                                trdata = trdata + tr.RTWid + "°";
                                trdata = trdata + tr.KTW + "°";
                                trdata = trdata + tr.KTWid + "°";
                                trdata = trdata + tr.Taxi + "°";
                                trdata = trdata + tr.Qualifikation + "°";
                                trdata = trdata + tr.Eid + "°";
                                send.Add(trdata);
                                break;
                            }

                        // 58: << Kliniktransport ändern >>

                        case 58:
                            {
                                // Changes an existing transport in place. Fields 3–18 set status,
                                // medical center, destination, flags and the vehicle ids paired
                                // with each vehicle flag. The patient, typ and ZOtext are left
                                // unchanged.
                                int Tid = Convert.ToInt32(Dvars[2]);
                                Transport et = DATAobjects.Transportanforderung.Find(Tfind => Tfind.Tid == Tid);
                                et.status = Convert.ToInt32(Dvars[3]);
                                et.MCid = Convert.ToInt32(Dvars[4]);
                                et.ZOid = Convert.ToInt32(Dvars[5]);
                                et.ZOinfo = Convert.ToBoolean(Dvars[6]);
                                et.SoSi = Convert.ToBoolean(Dvars[7]);
                                et.RTH = Convert.ToBoolean(Dvars[8]);
                                et.RTHid = Convert.ToInt32(Dvars[9]);
                                et.NAW = Convert.ToBoolean(Dvars[10]);
                                et.NAWid = Convert.ToInt32(Dvars[11]);
                                et.NEF = Convert.ToBoolean(Dvars[12]);
                                et.NEFid = Convert.ToInt32(Dvars[13]);
                                et.RTW = Convert.ToBoolean(Dvars[14]);
                                et.RTWid = Convert.ToInt32(Dvars[15]);
                                et.KTW = Convert.ToBoolean(Dvars[16]);
                                et.KTWid = Convert.ToInt32(Dvars[17]);
                                et.Taxi = Convert.ToBoolean(Dvars[18]);
                                // The transport is saved first. The log entry then names the
                                // patient the transport already points to.
                                saveExtTransport(et);
                                Patient tp = DATAobjects.patient.Find(Tfind => Tfind.id == et.Pid);
                                AUTOETB(user, "Der Kliniktransport [Tid: " + et.Tid + "] für " + tp.name + ", " + tp.vorname + " [Pid: " + tp.id + "] wurde geändert.");
                                sendAll.Add(C104_MedicalCenter());
                                sendAll.Add(C108_Transport());
                                break;
                            }

                        // 59: << Einsatzmittellokalisation setzen >>

                        case 59:
                            {
                                // Fields: 2 unit id, 3 latitude, 4 longitude. EMsetPos stores the
                                // position, and the log shows it with seven decimals.
                                int posEMid = Convert.ToInt32(Dvars[2]);
                                PointLatLng pos = new PointLatLng(Convert.ToDouble(Dvars[3]), Convert.ToDouble(Dvars[4]));
                                EMsetPos(posEMid, pos);
                                AUTOETB(user, "Die Lokalisation des Einsatzesmittels [EMid: " + posEMid + "] wurde auf N " + pos.Lat.ToString("0.0000000") + ", E " + pos.Lng.ToString("0.0000000") + " festgelegt");
                                sendAll.Add(C102_Einsatzmittel());
                                break;
                            }

                        // 60: << Einsatzabschnitt Neu >>

                        case 60:
                            {
                                // A new Einsatzabschnitt gets name, callsign, four radio channels,
                                // leader and deputy ids, and two phone numbers. Only when EAnew
                                // returns an id other than -1 are the section list and "29°"
                                // broadcast.
                                Einsatzabschnitt ea = new Einsatzabschnitt();
                                ea.name = Dvars[2];
                                ea.funkruf = Dvars[3];
                                ea.funkkanal1 = Dvars[4];
                                ea.funkkanal2 = Dvars[5];
                                ea.funkkanal3 = Dvars[6];
                                ea.funkkanal4 = Dvars[7];
                                ea.leiter = Convert.ToInt32(Dvars[8]);
                                ea.stvleiter = Convert.ToInt32(Dvars[9]);
                                ea.telefon1 = Dvars[10];
                                ea.telefon2 = Dvars[11];
                                ea.id = EAnew(ea);
                                if (ea.id != -1)
                                {
                                    sendAll.Add(C111_Einsatzabschnitt());
                                    sendAll.Add("29°");
                                }
                                break;
                            }

                        // 61: << Einsatzabschnitt ändern >>

                        case 61:
                            {
                                // Same fields as command 60, shifted by one because Dvars[2]
                                // carries the id of the section to overwrite. The broadcast is
                                // sent without checking the result of EAsave.
                                Einsatzabschnitt ea = new Einsatzabschnitt();
                                ea.id = Convert.ToInt32(Dvars[2]);
                                ea.name = Dvars[3];
                                ea.funkruf = Dvars[4];
                                ea.funkkanal1 = Dvars[5];
                                ea.funkkanal2 = Dvars[6];
                                ea.funkkanal3 = Dvars[7];
                                ea.funkkanal4 = Dvars[8];
                                ea.leiter = Convert.ToInt32(Dvars[9]);
                                ea.stvleiter = Convert.ToInt32(Dvars[10]);
                                ea.telefon1 = Dvars[11];
                                ea.telefon2 = Dvars[12];
                                EAsave(ea);
                                sendAll.Add(C111_Einsatzabschnitt());
                                sendAll.Add("29°");
                                break;
                            }

                        // 62: << Versorgung Neu >>

                        case 62:
                            {
                                // A new medical center gets name, two radio channels, bed counts
                                // for red, yellow and green, qualification, and the section id. A
                                // return value of -1 from MCnew suppresses the broadcast.
                                MedicalCenter mc = new MedicalCenter();
                                mc.name = Dvars[2];
                                mc.funkkanal1 = Dvars[3];
                                mc.funkkanal2 = Dvars[4];
                                mc.PLÄTZErot = Convert.ToInt32(Dvars[5]);
                                mc.PLÄTZEgelb = Convert.ToInt32(Dvars[6]);
                                mc.PLÄTZEgrün = Convert.ToInt32(Dvars[7]);
                                mc.qualifikation = Convert.ToInt32(Dvars[8]);
                                mc.abschnitt = Convert.ToInt32(Dvars[9]);
                                mc.id = MCnew(mc);
                                if (mc.id != -1)
                                {
                                    sendAll.Add(C104_MedicalCenter());
                                    sendAll.Add("29°");
                                }
                                break;
                            }

                        // 63: << Versorgung ändern >>

                        case 63:
                            {
                                // The existing medical center is edited in place. The fields match
                                // command 62 but are shifted by one for the id, and the section is
                                // not part of the message, so it stays unchanged.
                                MedicalCenter mc = DATAobjects.versorgungSAN.Find(Tfind => Tfind.id == int.Parse(Dvars[2]));
                                mc.name = Dvars[3];
                                mc.funkkanal1 = Dvars[4];
                                mc.funkkanal2 = Dvars[5];
                                mc.PLÄTZErot = Convert.ToInt32(Dvars[6]);
                                mc.PLÄTZEgelb = Convert.ToInt32(Dvars[7]);
                                mc.PLÄTZEgrün = Convert.ToInt32(Dvars[8]);
                                mc.qualifikation = Convert.ToInt32(Dvars[9]);
                                MCsave(mc);
                                sendAll.Add(C104_MedicalCenter());
                                sendAll.Add("29°");
                                break;
                            }

                        // 64: << Einsatzmittel Neu >>

                        case 64:
                            {
                                // A new unit gets callsign, transport flag, typ, two channels,
                                // fms, issi, melder, qualification and section. A return value of
                                // -1 from EMnew suppresses the broadcast.
                                Einsatzmittel einsatzmittelxNEU = new Einsatzmittel();
                                einsatzmittelxNEU.funkruf = Dvars[2];
                                einsatzmittelxNEU.transport = Convert.ToBoolean(Dvars[3]);
                                einsatzmittelxNEU.typ = Dvars[4];
                                einsatzmittelxNEU.funkkanal1 = Dvars[5];
                                einsatzmittelxNEU.funkkanal2 = Dvars[6];
                                einsatzmittelxNEU.fms = Dvars[7];
                                einsatzmittelxNEU.issi = Dvars[8];
                                einsatzmittelxNEU.melder = Dvars[9];
                                einsatzmittelxNEU.qualifikation = Convert.ToInt32(Dvars[10]);
                                einsatzmittelxNEU.abschnitt = Convert.ToInt32(Dvars[11]);
                                einsatzmittelxNEU.id = EMnew(einsatzmittelxNEU);
                                if (einsatzmittelxNEU.id != -1)
                                {
                                    sendAll.Add(C102_Einsatzmittel());
                                    sendAll.Add("29°");
                                }
                                break;
                            }

                        // 65: << Einsatzmittel Ändern >>

                        case 65:
                            {
                                // The existing unit is edited in place with the fields of command
                                // 64 shifted by one. The section field is not included, so it
                                // stays unchanged.
                                Einsatzmittel EMneu = DATAobjects.einsatzmittelSAN.Find(Tfind => Tfind.id == int.Parse(Dvars[2]));
                                EMneu.funkruf = Dvars[3];
                                EMneu.transport = Convert.ToBoolean(Dvars[4]);
                                EMneu.typ = Dvars[5];
                                EMneu.funkkanal1 = Dvars[6];
                                EMneu.funkkanal2 = Dvars[7];
                                EMneu.fms = Dvars[8];
                                EMneu.issi = Dvars[9];
                                EMneu.melder = Dvars[10];
                                EMneu.qualifikation = Convert.ToInt32(Dvars[11]);
                                EMsave(EMneu);
                                sendAll.Add(C102_Einsatzmittel());
                                sendAll.Add("29°");
                                break;
                            }

                        // 66: << Einsatzkraft Neu >>

                        case 66:
                            {
                                // A new staff member gets name, first name, medical and leadership
                                // qualification, section, assignment type and id, three phone
                                // numbers and info. The lists are broadcast regardless of what
                                // EKnew returns.
                                Personal ek = new Personal();
                                ek.name = Dvars[2];
                                ek.vorname = Dvars[3];
                                ek.MEDqualifikation = Convert.ToInt32(Dvars[4]);
                                ek.FÜqualifikation = Convert.ToInt32(Dvars[5]);
                                ek.einsatzabschnitt = Convert.ToInt32(Dvars[6]);
                                ek.ZuordnungTyp = Convert.ToInt32(Dvars[7]);
                                ek.ZuordnungID = Convert.ToInt32(Dvars[8]);
                                ek.TELprivat = Dvars[9];
                                ek.TELmobil = Dvars[10];
                                ek.TELdienst = Dvars[11];
                                ek.info = Dvars[12];
                                ek.id = EKnew(ek);
                                sendAll.Add(C112_Einsatzkräfte());
                                sendAll.Add("29°");
                                break;
                            }

                        // 67: << Einsatzkraft ändern >>

                        case 67:
                            {
                                // Same fields as command 66 in the same positions. The id of the
                                // record to overwrite comes last, in Dvars[13], not right after
                                // the command number.
                                Personal ek = new Personal();
                                ek.name = Dvars[2];
                                ek.vorname = Dvars[3];
                                ek.MEDqualifikation = Convert.ToInt32(Dvars[4]);
                                ek.FÜqualifikation = Convert.ToInt32(Dvars[5]);
                                ek.einsatzabschnitt = Convert.ToInt32(Dvars[6]);
                                ek.ZuordnungTyp = Convert.ToInt32(Dvars[7]);
                                ek.ZuordnungID = Convert.ToInt32(Dvars[8]);
                                ek.TELprivat = Dvars[9];
                                ek.TELmobil = Dvars[10];
                                ek.TELdienst = Dvars[11];
                                ek.info = Dvars[12];
                                ek.id = Convert.ToInt32(Dvars[13]);
                                EKsave(ek);
                                sendAll.Add(C112_Einsatzkräfte());
                                sendAll.Add("29°");
                                break;
                            }

                        // 68: << interner Transport speichern >>

                        case 68:
                            {
                                // Updates an internal transport. Fields 3–7 set medical center,
                                // destination id, destination text and the two flags. Field 8 is a
                                // count n, followed by n unit ids.
                                int Tid = Convert.ToInt32(Dvars[2]);
                                Transport tr = DATAobjects.Transportanforderung.Find(Tfind => Tfind.Tid == Tid);
                                tr.MCid = Convert.ToInt32(Dvars[3]);
                                tr.ZOid = Convert.ToInt32(Dvars[4]);
                                tr.ZOtext = Dvars[5];
                                tr.ZOinfo = Convert.ToBoolean(Dvars[6]);
                                tr.SoSi = Convert.ToBoolean(Dvars[7]);
                                List<int> trEM = new List<int>();
                                // The count is read again on every pass. For example, "…°2°14°15"
                                // yields units 14 and 15 from fields 9 and 10.
                                for (int i = 0; i < Convert.ToInt32(Dvars[8]); i++)
                                {
                                    trEM.Add(Convert.ToInt32(Dvars[9 + i]));
                                }
                                // Without units, only the transport is saved. With units, the
                                // overload returns an Einsatz id, whose dispatch text goes to the
                                // requester, and the Einsatz, unit and medical center lists are
                                // broadcast.
                                if (trEM.Count == 0)
                                {
                                    saveIntTransport(tr);
                                }
                                else
                                {
                                    int trEid = saveIntTransport(tr, trEM);
                                    send.Add(C010_EinsatzVersenden(trEid));
                                    sendAll.Add(C103_Einsätze());
                                    sendAll.Add(C102_Einsatzmittel());
                                    sendAll.Add(C104_MedicalCenter());
                                }
                                // The transport list is broadcast in both cases, after any other
                                // lists queued for this command.
                                sendAll.Add(C108_Transport());
                                break;
                            }

                        // 69: << Patient laden >>

                        case 69:
                            {
                                int tPid = Convert.ToInt32(Dvars[2]);
                                Patient tp = DATAobjects.patient.Find(Tfind => Tfind.id == tPid);
                                string tpdata = "30°";
                                tpdata = tpdata + tp.id + "°";
                                tpdata = tpdata + tp.name + "°";
                                tpdata = tpdata + tp.vorname + "°";
                                tpdata = tpdata + tp.geburtsdatum.ToString("yyyy°MM°dd°");
                                tpdata = tpdata + tp.schlüssel + "°";
                                tpdata = tpdata + tp.info + "°";
                                send.Add(tpdata);
                                break;
                            }

                        // 70: << Status für alle setzen >>

                        case 70:
                            {
                                int as1 = Convert.ToInt32(Dvars[2]);
                                int as2 = Convert.ToInt32(Dvars[3]);
                                setAllStatus(as1, as2);
                                sendAll.Add(C102_Einsatzmittel());
                                break;
                            }

                        // 71: << Transportstatus setzen >>

                        case 71:
                            {
                                // setTransportStatus receives the two fields in the order they
                                // arrive, and both the transport and medical center lists are then
                                // broadcast.
                                int ts1 = Convert.ToInt32(Dvars[2]);
                                int ts2 = Convert.ToInt32(Dvars[3]);
                                setTransportStatus(ts1, ts2);
                                sendAll.Add(C108_Transport());
                                sendAll.Add(C104_MedicalCenter());
                                break;
                            }

                        // 72: << interner Transport Neu >>

                        case 72:
                            {
                                // A new internal transport is created with typ 2 and status 1.
                                // Fields: 2 patient, 3 medical center, 4 destination id, 5
                                // destination text, 6–7 flags, 8 required qualification.
                                Transport tr = new Transport();
                                tr.Pid = Convert.ToInt32(Dvars[2]);
                                tr.MCid = Convert.ToInt32(Dvars[3]);
                                tr.ZOid = Convert.ToInt32(Dvars[4]);
                                tr.ZOtext = Dvars[5];
                                tr.ZOinfo = Convert.ToBoolean(Dvars[6]);
                                tr.SoSi = Convert.ToBoolean(Dvars[7]);
                                tr.Qualifikation = Convert.ToInt32(Dvars[8]);
                                tr.status = 1;
                                tr.typ = 2;
                                // The broadcast follows the same pattern as command 54, ending
                                // with a bare "23°".
                                newTransport(tr);
                                sendAll.Add(C104_MedicalCenter());
                                sendAll.Add(C108_Transport());
                                sendAll.Add("23°");
                                break;
                            }

                        // 73: << Versorgungslokalisation setzen >>

                        case 73:
                            {
                                // Fields: 2 medical center id, 3 latitude, 4 longitude. MCsetPos
                                // stores the position before the log entry and the medical center
                                // broadcast.
                                int posMCid = Convert.ToInt32(Dvars[2]);
                                PointLatLng pos = new PointLatLng(Convert.ToDouble(Dvars[3]), Convert.ToDouble(Dvars[4]));
                                MCsetPos(posMCid, pos);
                                AUTOETB(user, "Die Lokalisation des MedicalCenters [EMid: " + posMCid + "] wurde auf N " + pos.Lat.ToString("0.0000000") + ", E " + pos.Lng.ToString("0.0000000") + " festgelegt");
                                sendAll.Add(C104_MedicalCenter());
                                break;
                            }
                    }
                    }
                    catch
                    {
                        // The report names the command and connection. The loop then continues
                        // with the next '^' piece of the same packet.
                        ERROR("Der Befehl " + command + " von Client " + uID + " konnte nicht ausgeführt werden", "N0003");
                    }
                }
                // The direct reply joins entries with '^' and replaces the final '^' with '*'.
                // Each batch is written as one byte holding the block count, followed by the text
                // padded to that many 1024-byte blocks, mirroring the incoming framing.
                if (send.Count != 0)
                {
                    string sendmsg = "";
                    for (int a = 0; a < send.Count; a++)
                    {
                        // Before an entry would push the batch past 261100 characters, the current
                        // batch is flushed as its own framed message. A large reply can therefore
                        // reach the client as several '*'-terminated messages.
                        if (sendmsg.Length + send[a].Length > 261100)
                        {
                            // The last character of a non-empty batch is always the '^' added
                            // after its last entry, so cutting one character and adding '*' marks
                            // the end of the batch.
                            sendmsg = sendmsg.Substring(0, sendmsg.Length - 1) + "*";
                            b = System.Text.Encoding.Default.GetBytes(sendmsg);
                            // The value StreamSizing returns is used as the block count. The cast
                            // to byte keeps only its low 8 bits.
                            int blockLength = StreamSizing(b);
                            b = new byte[1];
                            b[0] = (byte)blockLength;
                            tcpStream.Find(Tfind => Tfind.id == uID).stream.Write(b, 0, 1);
                            // The text is padded with '\0' to exactly count×1024 characters before
                            // encoding. For example, 1500 characters with a count of 2 are padded
                            // to 2048.
                            b = System.Text.Encoding.Default.GetBytes(sendmsg.PadRight(blockLength * 1024, '\0'));
                            tcpStream.Find(Tfind => Tfind.id == uID).stream.Write(b, 0, blockLength * 1024);
                            sendmsg = "";
                        }
                        sendmsg = sendmsg + send[a];
                        sendmsg = sendmsg + "^";
                    }
                    // The remaining batch is always non-empty here, because the loop appends at
                    // least one entry and a '^' after any flush.
                    sendmsg = sendmsg.Substring(0, sendmsg.Length - 1) + "*";
                    b = System.Text.Encoding.Default.GetBytes(sendmsg);
                    int LL = StreamSizing(b);
                    b = new byte[1];
                    b[0] = (byte)LL;
                    tcpStream.Find(Tfind => Tfind.id == uID).stream.Write(b, 0, 1);
                    b = System.Text.Encoding.Default.GetBytes(sendmsg.PadRight(LL * 1024, '\0'));
                    tcpStream.Find(Tfind => Tfind.id == uID).stream.Write(b, 0, LL * 1024);
                }
                // This 100 ms pause comes between the direct reply and the broadcast, and
                // NetworkMutex is still held during it.
                Thread.Sleep(100);
                if (sendAll.Count != 0)
                {
                    string sendmsg = "";
                    // Broadcast entries are batched with the same 261100-character limit and the
                    // same '*' ending. The batches are passed to XsendToAll as text, without the
                    // block framing used for the direct reply.
                    for (int c = 0; c < sendAll.Count; c++)
                    {
                        if (sendmsg.Length + sendAll[c].Length > 261100)
                        {
                            XsendToAll(sendmsg.Substring(0, sendmsg.Length - 1) + "*");
                            sendmsg = "";
                        }
                        sendmsg = sendmsg + sendAll[c] + "^";
                    }
                    XsendToAll(sendmsg.Substring(0, sendmsg.Length - 1) + "*");
                }
                // A further 500 ms pause, still holding the mutex, before the next header read is
                // started.
                Thread.Sleep(500);
                // A one-byte BeginRead into streambyte is started again, with uID as state. Its
                // completion calls this method, which reads that byte as the next header.
                tcpStream.Find(Tfind => Tfind.id == uID).stream.BeginRead(tcpStream.Find(Tfind => Tfind.id == uID).streambyte, 0, 1, newServerInput, uID);
                // The mutex is released only after the next read has been started, so the
                // connection's tcpStream entry is not changed by other handlers in between.
                NetworkMutex.ReleaseMutex();
            }
        }
    }
}
