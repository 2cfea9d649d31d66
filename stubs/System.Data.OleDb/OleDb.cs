// Stand-in for the Access database engine (ACE OLE DB with System.Data.OleDb), which can't be had
// here. An .accdb file is a SQLite file; the classes hand each command on to Mono.Data.Sqlite and
// keep what the server relies on from Access: parameters bind by position whatever their names,
// integers come back as Int32, Yes/No as Boolean, Date/Time as DateTime, an empty field as DBNull.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer,
        VarChar,
        Double,
        Boolean,
        DBTimeStamp,
        Date
    }

    public class OleDbConnection
    {
        internal SqliteConnection sqlite;

        public string ConnectionString { get; set; }

        public void Open()
        {
            string datei = Regex.Match(ConnectionString ?? "", "Data Source=([^;]*)").Groups[1].Value;
            if (!File.Exists(datei))
                throw new FileNotFoundException("Datenbank nicht gefunden", datei);
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = datei;
            sqlite = new SqliteConnection(builder.ToString());
            sqlite.Open();
        }

        public void Close()
        {
            if (sqlite != null)
            {
                sqlite.Dispose();
                sqlite = null;
            }
        }
    }

    public class OleDbParameter
    {
        public OleDbType OleDbType;
        public object Value;
    }

    public class OleDbParameterCollection
    {
        internal List<OleDbParameter> liste = new List<OleDbParameter>();

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            OleDbParameter parameter = new OleDbParameter();
            parameter.OleDbType = oleDbType;
            liste.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            liste.Clear();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        private SqliteCommand Befehl()
        {
            if (Connection == null || Connection.sqlite == null)
                throw new InvalidOperationException("Die Verbindung ist nicht geöffnet");
            SqliteCommand befehl = Connection.sqlite.CreateCommand();
            // Access binds @names by their position, so the n-th placeholder takes the n-th value
            int n = 0;
            befehl.CommandText = Regex.Replace(CommandText, @"@\w+", m => "@p" + n++);
            for (int i = 0; i < n && i < Parameters.liste.Count; i++)
                befehl.Parameters.AddWithValue("@p" + i, Parameters.liste[i].Value ?? DBNull.Value);
            return befehl;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand befehl = Befehl())
                return befehl.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand befehl = Befehl())
                return OleDbDataReader.Wert(befehl.ExecuteScalar());
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Befehl().ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        internal static object Wert(object wert)
        {
            // SQLite counts in 64 bits; Access' Long Integer and AutoNumber are 32 bits wide
            if (wert is long)
                return (int)(long)wert;
            return wert;
        }

        public object this[int i]
        {
            get { return Wert(reader.GetValue(i)); }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
