/*
 * Plain data holder for one release-note entry, holding a list of integer pns and several strings,
 * with no logic of its own.
 */
using System.Collections.Generic;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ReleaseNote
    {
        public List<int> pns { get; set; }
        public string version { get; set; }

        public string notes { get; set; }
        public string plateform { get; set; }
        public string date { get; set; }
        public string url { get; set; }
    }
}
