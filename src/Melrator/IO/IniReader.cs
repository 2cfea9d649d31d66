/*
 * Writes and reads a line-based settings text. INIwriter builds the whole text in memory from a
 * title line, "//" comment lines and value lines, and write saves it in one step. INIreader loads
 * such a file and turns every value line into an INIelement holding section, definition and value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melrator.IO
{
    public class INIwriter
    {
        private string sendstream;

        public void addComment(string comment)
        {
            sendstream += "//" + comment + "\n";
        }

        public void addValue(string section, string definition, string value)
        {
            // For section "A", definition "b" and value "c", the line is "§A$b=c".
            sendstream += "§" + section + "$" + definition + "=" + value + "\n";
        }

        public void write(string path)
        {
            File.WriteAllText(path, sendstream);
        }

        public INIwriter(string title)
        {
            sendstream = title + "\n";
        }
    }

    public class INIreader
    {
        public List<INIelement> Items = new List<INIelement>();

        private string[] cut0 = { "\n" };
        private string[] cut1 = { "§", "$", "="};

        public INIreader(string path)
        {
            string inhalt = File.ReadAllText(path);
            string[] data = inhalt.Split(cut0, StringSplitOptions.RemoveEmptyEntries);

            // Only the value lines written by addValue start with §; the title line of the INIwriter
            // constructor (which may be empty, so that the split drops it) and comments are skipped.
            for(int i = 0; i < data.Count(); i++)
            {
                if (data[i].StartsWith("§"))
                {
                    // Splitting "§A$b=c" gives "", "A", "b", "c", because the text before the
                    // leading § becomes an empty first piece; only pieces 1 to 3 are kept.
                    string[] concrete = data[i].Split(cut1, StringSplitOptions.None);
                    Items.Add(new INIelement(concrete[1], concrete[2], concrete[3]));
                }
            }
        }
    }

    public class INIelement
    {
        public string section;
        public string definition;
        public string value;

        public INIelement(string section, string definition, string value)
        {
            this.section = section;
            this.definition = definition;
            this.value = value;
        }
    }
}
