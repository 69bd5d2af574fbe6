/*
 * Holds a datalog file's number and name length, and a list of file names that starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace torsaTix.Model
{
    public class DatalogFileInfo
    {
        public ushort FileNumber { get; set; }

        public ushort NameLength { get; set; }
    }

    public class DatalogFileNames
    {
        public DatalogFileNames()
        {
            FileNames = new List<string>();
        }

        public List<string> FileNames { get; set; }
    }
}
