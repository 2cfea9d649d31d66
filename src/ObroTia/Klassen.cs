using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ObroTia
{
    /// <summary>
    /// A user of the server, from Benutzer.accdb or one of the built-in superusers.
    /// </summary>
    public class User
    {
        public int id;
        public string username;
        public string passwort;     //CreateMD5 des Passworts
        public string name;
        public int apTyp;           //Arbeitsplatztyp der Superuser (101 Monitor, 102 Decoder), sonst 0

        public User(int id, string username, string passwort, string name, int apTyp)
        {
            this.id = id;
            this.username = username;
            this.passwort = passwort;
            this.name = name;
            this.apTyp = apTyp;
        }
    }

    public class idTCPclient
    {
        public int id;
        public TcpClient client;

        public idTCPclient(int id, TcpClient client)
        {
            this.id = id;
            this.client = client;
        }
    }

    public class idTCPstream
    {
        public int id;              //Verbindungsnummer
        public int uid;             //ID des angemeldeten Benutzers
        public NetworkStream stream;
        public byte[] streambyte = new byte[1];     //Größe des nächsten Pakets

        public idTCPstream(int id, NetworkStream stream)
        {
            this.id = id;
            this.stream = stream;
        }
    }

    /// <summary>
    /// A recently opened incident database, kept in settings.ini.
    /// </summary>
    public class LastDBs
    {
        public DateTime opened;
        public string name;
        public string path;

        public LastDBs(DateTime opened, string name, string path)
        {
            this.opened = opened;
            this.name = name;
            this.path = path;
        }
    }

    /// <summary>
    /// Sorts the most recently opened database first.
    /// </summary>
    public class LastDBsComparer : IComparer<LastDBs>
    {
        public int Compare(LastDBs x, LastDBs y)
        {
            return y.opened.CompareTo(x.opened);
        }
    }

    /// <summary>
    /// Sorts the newest status first, so that [0] is the unit's current status.
    /// </summary>
    public class StatusComparer : IComparer<EinsatzmittelStatus>
    {
        public int Compare(EinsatzmittelStatus x, EinsatzmittelStatus y)
        {
            return y.Zeit.CompareTo(x.Zeit);
        }
    }

    public class Int2
    {
        public int a;
        public int b;

        public Int2(int a, int b)
        {
            this.a = a;
            this.b = b;
        }
    }

    public class Int3
    {
        public int a;
        public int b;
        public int c;
    }

    /// <summary>
    /// Row of EinsatzmittelZielort while the units are loaded.
    /// </summary>
    public class EMZO
    {
        public int em;
        public int e;
        public int zotyp;
        public int zo;
        public string zotext;
    }

    /// <summary>
    /// Row of EinsatzmittelStatus while the units are loaded.
    /// </summary>
    public class EMSTA
    {
        public int em;
        public int e;
        public int status;
        public DateTime time;
    }

    /// <summary>
    /// Row of MedicalcenterPatienten while the medical centres are loaded.
    /// </summary>
    public class MCPAT
    {
        public int MC;
        public int P;
        public bool aktiv;
    }

    public static class Variablen
    {
        public static Mutex Mdatenbank = new Mutex();
    }

    public static class STATUS
    {
        public enum EM
        {
            Einsatzbereit = 1,      //frei auf Funk
            Abkömmlich = 2          //am Standort
        }
    }

    public enum TransportStatus
    {
        StartfreigabeErteilt = 3    //nach 1 angefordert und 2 disponiert
    }
}
