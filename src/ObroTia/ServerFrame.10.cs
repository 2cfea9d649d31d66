/*
 * Turns the shared collections in DATAobjects into text records for sending: medical centers, GIS
 * markers, general event data, rescue vehicles, transport requests, chat, log entries, sections
 * and personnel. Each record starts with a three-digit message code, and every field after it ends
 * with "°". Records of one collection are joined with "^", and an empty collection becomes just
 * "0°". Most list builders add a position marker after the code: 4 for a lone record, 1 for the
 * first, 3 for the last and 2 for any in between. The methods only read DATAobjects and users, so
 * they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using GMap.NET;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        #region Einsendungen


        #region ausgehend
        /// <summary>
        /// Builds code 104 records for the medical centers. The patient field is a nested list
        /// whose values are separated by "~", or "KP°" when the center has no patients.
        /// </summary>
        private string C104_MedicalCenter()
        {
            // Sorting by name means record order and position markers follow alphabetical order,
            // not the order of versorgungSAN.
            MedicalCenter[] mc = DATAobjects.versorgungSAN.OrderBy(x => x.name).ToArray();
            List<string> txtList = new List<string>();
            for (int i = 0; i < mc.Count(); i++)
            {
                string txt = "104°";
                // Example: with three centers the markers are 1, 2, 3. With a single center the
                // marker is 4 instead of 1, so a receiver can tell the list is complete after one
                // record.
                if (mc.Count() == 1) txt += "4°";
                else if (i == 0) txt += "1°";
                else if (i == (mc.Count() - 1)) txt += "3°";
                else txt += "2°";
                txt += mc[i].id + "°";
                txt += mc[i].name + "°";
                txt += mc[i].abschnitt + "°";
                txt += mc[i].funkkanal1 + "°";
                txt += mc[i].funkkanal2 + "°";
                txt += mc[i].PLÄTZErot + "°";
                txt += mc[i].PLÄTZEgelb + "°";
                txt += mc[i].PLÄTZEgrün + "°";
                txt += mc[i].qualifikation + "°";
                if (mc[i].patient.Count > 0)
                {
                    // Every patient except the last gets id, name, first name, rating, active flag
                    // and transport id, each closed by "~". The last patient is written separately
                    // below so that its final value ends in "°", which closes the whole patient
                    // field. Example: two patients give "id~name~...~tid~id~name~...~tid°".
                    for (int j = 0; j < mc[i].patient.Count - 1; j++)
                    {
                        // Each patient entry on the center holds only a Pid, so the full record is
                        // looked up in DATAobjects.patient.
                        Patient p = DATAobjects.patient.Find(x => x.id == mc[i].patient[j].Pid);
                        txt += p.id + "~";
                        txt += p.name + "~";
                        txt += p.vorname + "~";
                        txt += p.einstufung + "~";
                        txt += mc[i].patient[j].aktiv + "~";
                        // Any exception while reading the latest transport, for instance when none
                        // exists for the patient, lands in the catch. The catch writes -1, the
                        // same as a finished transport.
                        try
                        {
                            Transport t = DATAobjects.Transportanforderung.FindLast(x => x.Pid == p.id);
                            // Only the most recent transport for the patient counts. A status
                            // below 10 sends its Tid; 10 or above sends -1.
                            if (t.status < 10) txt += t.Tid + "~";
                            else txt += "-1~";
                        }
                        catch
                        {
                            txt += "-1~";
                        }
                    }
                    // This is the last (or only) patient; its closing transport value uses "°"
                    // instead of "~".
                    Patient p1 = DATAobjects.patient.Find(x => x.id == mc[i].patient[mc[i].patient.Count - 1].Pid);
                    txt += p1.id + "~";
                    txt += p1.name + "~";
                    txt += p1.vorname + "~";
                    txt += p1.einstufung + "~";
                    txt += mc[i].patient[mc[i].patient.Count - 1].aktiv + "~";
                    try
                    {
                        Transport t = DATAobjects.Transportanforderung.FindLast(x => x.Pid == p1.id);
                        if (t.status < 10) txt += t.Tid + "°";
                        else txt += "-1°";
                    }
                    catch
                    {
                        txt += "-1°";
                    }
                }
                else
                {
                    // This marker takes the place of the whole patient list, so the field count
                    // stays the same as for a center with patients.
                    txt += "KP°";
                }
                // The coordinates come after the patient field, so a receiver has to split the
                // nested patient list off before it can read them.
                txt += mc[i].xPos + "°";
                txt += mc[i].yPos + "°";
                txtList.Add(txt);
            }

            // Joins the records with "^" and leaves no trailing separator, e.g. records A, B, C
            // become "A^B^C". With no records the result is "0°", which carries no code or marker.
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds code 105 records for the GIS markers in list order. Latitude and longitude are
        /// doubles joined into the string, so they use the current culture's number format.
        /// </summary>
        private string C105_GISmarker()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.GISmarker.Count; i++)
            {
                string txt = "105°";
                if (DATAobjects.GISmarker.Count == 1) txt += "4°";
                else if (i == 0) txt += "1°";
                else if (i == (DATAobjects.GISmarker.Count - 1)) txt += "3°";
                else txt += "2°";
                txt += DATAobjects.GISmarker[i].id + "°";
                txt += DATAobjects.GISmarker[i].pos.Lat + "°";
                txt += DATAobjects.GISmarker[i].pos.Lng + "°";
                txt += DATAobjects.GISmarker[i].kategorie + "°";
                txt += DATAobjects.GISmarker[i].text + "°";
                txt += DATAobjects.GISmarker[i].verfasser + "°";
                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds one code 106 record with the event name, object, place, coordinates, organizer
        /// and organizer phone. It has no position marker and no "0°" case, because it always
        /// returns exactly one record.
        /// </summary>
        private string C106_Allgemein()
        {
            string txt = "106°";
            txt += DATAobjects.VVeranstaltung + "°";
            txt += DATAobjects.VObjekt + "°";
            txt += DATAobjects.VOrt + "°";
            txt += DATAobjects.VLocation.Lat + "°";
            txt += DATAobjects.VLocation.Lng + "°";
            txt += DATAobjects.VVeranstalter + "°";
            txt += DATAobjects.VTelefonVeranstalter + "°";

            return txt;
        }

        /// <summary>
        /// Builds code 107 records for the rescue vehicles. Unlike the other list builders there is
        /// no position marker, so the id comes directly after the code.
        /// </summary>
        private string C107_Rettungsmittel()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.rettungsmittelSAN.Count; i++)
            {
                string txt = "107°";
                txt += DATAobjects.rettungsmittelSAN[i].id + "°";
                txt += DATAobjects.rettungsmittelSAN[i].funkruf + "°";
                txt += DATAobjects.rettungsmittelSAN[i].funkkanal + "°";
                txt += DATAobjects.rettungsmittelSAN[i].medQualifikation + "°";

                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds code 108 records for the transport requests, with 22 positional fields after the
        /// marker. A receiver that splits on "°" reads fields by index, so inserting or reordering
        /// a field shifts every field after it.
        /// </summary>
        private string C108_Transport()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.Transportanforderung.Count; i++)
            {
                string txt = "108°";
                if (DATAobjects.Transportanforderung.Count == 1) txt += "4°";
                else if (i == 0) txt += "1°";
                else if (i == (DATAobjects.Transportanforderung.Count - 1)) txt += "3°";
                else txt += "2°";
                txt += DATAobjects.Transportanforderung[i].Tid + "°";
                txt += DATAobjects.Transportanforderung[i].typ + "°";
                // The status field is the same one C104_MedicalCenter compares against 10 to
                // decide whether a transport still counts as open.
                txt += DATAobjects.Transportanforderung[i].status + "°";
                txt += DATAobjects.Transportanforderung[i].Pid + "°";
                txt += DATAobjects.Transportanforderung[i].MCid + "°";
                txt += DATAobjects.Transportanforderung[i].ZOid + "°";
                txt += DATAobjects.Transportanforderung[i].ZOtext + "°";
                txt += DATAobjects.Transportanforderung[i].ZOinfo + "°";
                txt += DATAobjects.Transportanforderung[i].SoSi + "°";
                txt += DATAobjects.Transportanforderung[i].RTH + "°";
                txt += DATAobjects.Transportanforderung[i].RTHid + "°";
                txt += DATAobjects.Transportanforderung[i].NAW + "°";
                txt += DATAobjects.Transportanforderung[i].NAWid + "°";
                txt += DATAobjects.Transportanforderung[i].NEF + "°";
                txt += DATAobjects.Transportanforderung[i].NEFid + "°";
                txt += DATAobjects.Transportanforderung[i].RTW + "°";
                txt += DATAobjects.Transportanforderung[i].RTWid + "°";
                txt += DATAobjects.Transportanforderung[i].KTW + "°";
                txt += DATAobjects.Transportanforderung[i].KTWid + "°";
                txt += DATAobjects.Transportanforderung[i].Taxi + "°";
                txt += DATAobjects.Transportanforderung[i].Qualifikation + "°";
                txt += DATAobjects.Transportanforderung[i].Eid + "°";
                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds code 109 chat records with no position marker.
        /// </summary>
        private string C109_Chat()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.Chat.Count; i++)
            {
                string txt = "109°" + DATAobjects.Chat[i].Cid + "°";
                // Because the format uses "°" as the separator, hour, minute and second become
                // three separate fields. Example: 14:05:09 becomes "14°05°09°".
                txt += DATAobjects.Chat[i].time.ToString("HH°mm°ss") + "°";
                txt += DATAobjects.Chat[i].name + "°";
                txt += DATAobjects.Chat[i].text + "°";
                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds code 110 log-book records with position markers.
        /// </summary>
        private string C110_Einsatztagebuch()
        {
            List<String> txtList = new List<String>();
            {
                for (int i = 0; i < DATAobjects.ETB.Count; i++)
                {
                    string txt = "110°";
                    if (DATAobjects.ETB.Count == 1) txt += "4°";
                    else if (i == 0) txt += "1°";
                    else if (i == (DATAobjects.ETB.Count - 1)) txt += "3°";
                    else txt += "2°";


                    txt += DATAobjects.ETB[i].id + "°";
                    // The format string already ends with "°", so no separator is appended here.
                    // It produces six fields: year, month, day, hour, minute and second.
                    txt += DATAobjects.ETB[i].zeit.ToString("yyyy°MM°dd°HH°mm°ss°");
                    txt += DATAobjects.ETB[i].autoeintrag + "°";
                    // The entry stores the author as a user id; the record sends the matching
                    // user's name from users instead.
                    txt += users.Find(x => x.id == DATAobjects.ETB[i].verfasser).name + "°";
                    txt += DATAobjects.ETB[i].ereignis + "°";
                    txt += DATAobjects.ETB[i].bemerkung + "°";
                    txtList.Add(txt);
                }
                string txt1 = "";
                if (txtList.Count > 0)
                {
                    for (int i = 0; i < txtList.Count - 1; i++)
                    {
                        txt1 += txtList[i] + "^";
                    }
                    txt1 += txtList[txtList.Count - 1];
                }
                else
                {
                    txt1 = "0°";
                }
                return txt1;
            }
        }
        /// <summary>
        /// Builds code 111 records for the sections, with id, name, call sign, four radio channels,
        /// leader, deputy leader and two phone numbers.
        /// </summary>
        private string C111_Einsatzabschnitt()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.einsatzabschnittSAN.Count; i++)
            {
                string txt = "111°";
                if (DATAobjects.einsatzabschnittSAN.Count == 1) txt += "4°";
                else if (i == 0) txt += "1°";
                else if (i == (DATAobjects.einsatzabschnittSAN.Count - 1)) txt += "3°";
                else txt += "2°";
                txt += DATAobjects.einsatzabschnittSAN[i].id + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].name + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].funkruf + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].funkkanal1 + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].funkkanal2 + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].funkkanal3 + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].funkkanal4 + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].leiter + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].stvleiter + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].telefon1 + "°";
                txt += DATAobjects.einsatzabschnittSAN[i].telefon2 + "°";
                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        /// <summary>
        /// Builds code 112 records for the personnel, with names, section, assignment type and id,
        /// two qualifications, three phone numbers and info.
        /// </summary>
        private string C112_Einsatzkräfte()
        {
            List<string> txtList = new List<string>();
            for (int i = 0; i < DATAobjects.einsatzkräfteSAN.Count; i++)
            {
                string txt = "112°";
                if (DATAobjects.einsatzkräfteSAN.Count == 1) txt += "4°";
                else if (i == 0) txt += "1°";
                else if (i == (DATAobjects.einsatzkräfteSAN.Count - 1)) txt += "3°";
                else txt += "2°";
                txt += DATAobjects.einsatzkräfteSAN[i].id + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].name + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].vorname + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].einsatzabschnitt + "°";
                // ZuordnungTyp and ZuordnungID are sent as a pair, so the receiver needs the type
                // to tell which kind of object the id refers to.
                txt += DATAobjects.einsatzkräfteSAN[i].ZuordnungTyp + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].ZuordnungID + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].MEDqualifikation + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].FÜqualifikation + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].TELprivat + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].TELmobil + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].TELdienst + "°";
                txt += DATAobjects.einsatzkräfteSAN[i].info + "°";
                txtList.Add(txt);
            }
            string txt1 = "";
            if (txtList.Count > 0)
            {
                for (int i = 0; i < txtList.Count - 1; i++)
                {
                    txt1 += txtList[i] + "^";
                }
                txt1 += txtList[txtList.Count - 1];
            }
            else
            {
                txt1 = "0°";
            }
            return txt1;
        }
        #endregion
        #endregion
    }
}
