/*
 * Holds one datalog entry as four display strings: record number, time, sample type and content,
 * with all members kept from linker trimming.
 */
using System;
using torsaTix.Model;
using Xamarin.Forms;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [Xamarin.Forms.Internals.Preserve(AllMembers =true)]
    public class SP710DatalogRecord
    {
        //记录编号
        public string Index { get; set; }
        //时间
        public string Time { get; set; }
        //采样类型
        public string Type { get; set; }
        //内容
        public string Content { get; set; }
    }
}
