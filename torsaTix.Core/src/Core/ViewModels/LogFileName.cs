/*
 * Holds one data log file entry as a bindable view model: its list position, its name, a log count
 * and a text form of that count, plus a spare string property. Every setter returns early when the
 * value is unchanged, comparing strings ordinally, so change notifications fire only on real
 * changes.
 */
using System;
using torsaTix.Model;
using torsaTix.Core.Resources;
using MvvmCross.Commands;
using MvvmCross.ViewModels;



namespace torsaTix.Core.ViewModels
{
    public class LogFileName : MvxViewModel
    {
        /// <summary>
        /// Position in the list; ReadFileList numbers device files from 1, so the first name gets
        /// Index 1, while the simulator.log entry uses 0.
        /// </summary>
        ushort index;
        public ushort Index
        {
            get { return index; }
            set
            {
                if (index == value) return;
                index = value;
                this.RaisePropertyChanged(nameof(Index));
            }
        }

        string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (string.Equals(this.fileName, value, StringComparison.Ordinal))
                    return;
                this.fileName = value;
                this.RaisePropertyChanged(nameof(FileName));
            }
        }


        int logCount;
        public int LogCount
        {
            get { return logCount; }
            set
            {
                if (logCount == value)
                    return;
                logCount = value;
                this.RaisePropertyChanged(nameof(LogCount));
            }
        }

        /// <summary>
        /// Not kept in step with LogCount here; the export task assigns it from LogCount.ToString()
        /// after reading the count.
        /// </summary>
        string logCountString = string.Empty;
        public string LogCountString
        {
            get { return logCountString; }
            set
            {
                if (string.Equals(logCountString, value, StringComparison.Ordinal))
                    return;
                logCountString = value;
                this.RaisePropertyChanged(nameof(LogCountString));
            }
        }

        string dummy = string.Empty;
        public string Dummy
        {
            get { return dummy; }
            set
            {
                if (String.Equals(dummy, value, StringComparison.Ordinal))
                    return;
                dummy = value;
                this.RaisePropertyChanged(nameof(Dummy));
            }
        }
    }
}
