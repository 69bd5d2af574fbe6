/*
 * Holds one pre-built PropertyChangedEventArgs per property name, so a class raising
 * PropertyChanged for these names can pass a shared instance instead of allocating new arguments
 * on each raise. Each field is created once, when the type is initialized. Its PropertyName is the
 * field's own name, taken through nameof.
 */
using System.ComponentModel;

namespace torsaTix.Core
{
    /// <summary>Cached PropertyChanged arguments, one per property raised through it.</summary>
    internal static class PropertyChangedEventArgsCache
    {
        /// <summary>
        /// Here nameof refers to the field itself, so renaming a field also renames the
        /// PropertyName it carries. A listener that compares against the old string would stop
        /// matching.
        /// </summary>
        public static readonly PropertyChangedEventArgs BinName = new PropertyChangedEventArgs(nameof(BinName));
        public static readonly PropertyChangedEventArgs BinNameVisible = new PropertyChangedEventArgs(nameof(BinNameVisible));
        /// <summary>
        /// Command entries carry the name of the property holding the command. Raising one signals
        /// that the property changed, not that the command ran.
        /// </summary>
        public static readonly PropertyChangedEventArgs CheckUpdateCommand = new PropertyChangedEventArgs(nameof(CheckUpdateCommand));
        public static readonly PropertyChangedEventArgs DatalogViewModel = new PropertyChangedEventArgs(nameof(DatalogViewModel));
        public static readonly PropertyChangedEventArgs DoubleProgress = new PropertyChangedEventArgs(nameof(DoubleProgress));
        public static readonly PropertyChangedEventArgs DownloadCommand = new PropertyChangedEventArgs(nameof(DownloadCommand));
        public static readonly PropertyChangedEventArgs EnterPasswordCommand = new PropertyChangedEventArgs(nameof(EnterPasswordCommand));
        public static readonly PropertyChangedEventArgs HasPassword = new PropertyChangedEventArgs(nameof(HasPassword));
        /// <summary>
        /// Height1 to Height16 and Volume1 to Volume16 form two sets of sixteen names each. A
        /// seventeenth numbered property would need its own field here.
        /// </summary>
        public static readonly PropertyChangedEventArgs Height1 = new PropertyChangedEventArgs(nameof(Height1));
        /// <summary>
        /// Entries are sorted in ordinal string order, so Height10 to Height16 come before Height2
        /// and the lowercase firstItem comes last. Keeping new entries in that order makes a
        /// missing name easy to spot, and a duplicate field name would not compile.
        /// </summary>
        public static readonly PropertyChangedEventArgs Height10 = new PropertyChangedEventArgs(nameof(Height10));
        public static readonly PropertyChangedEventArgs Height11 = new PropertyChangedEventArgs(nameof(Height11));
        public static readonly PropertyChangedEventArgs Height12 = new PropertyChangedEventArgs(nameof(Height12));
        public static readonly PropertyChangedEventArgs Height13 = new PropertyChangedEventArgs(nameof(Height13));
        public static readonly PropertyChangedEventArgs Height14 = new PropertyChangedEventArgs(nameof(Height14));
        public static readonly PropertyChangedEventArgs Height15 = new PropertyChangedEventArgs(nameof(Height15));
        public static readonly PropertyChangedEventArgs Height16 = new PropertyChangedEventArgs(nameof(Height16));
        public static readonly PropertyChangedEventArgs Height2 = new PropertyChangedEventArgs(nameof(Height2));
        public static readonly PropertyChangedEventArgs Height3 = new PropertyChangedEventArgs(nameof(Height3));
        public static readonly PropertyChangedEventArgs Height4 = new PropertyChangedEventArgs(nameof(Height4));
        public static readonly PropertyChangedEventArgs Height5 = new PropertyChangedEventArgs(nameof(Height5));
        public static readonly PropertyChangedEventArgs Height6 = new PropertyChangedEventArgs(nameof(Height6));
        public static readonly PropertyChangedEventArgs Height7 = new PropertyChangedEventArgs(nameof(Height7));
        public static readonly PropertyChangedEventArgs Height8 = new PropertyChangedEventArgs(nameof(Height8));
        public static readonly PropertyChangedEventArgs Height9 = new PropertyChangedEventArgs(nameof(Height9));
        /// <summary>
        /// HeightHeader and VolumeHeader are names of their own, so raising them tells listeners
        /// nothing about the numbered entries.
        /// </summary>
        public static readonly PropertyChangedEventArgs HeightHeader = new PropertyChangedEventArgs(nameof(HeightHeader));
        /// <summary>
        /// Every raiser shares the same instances. This is sound because PropertyChangedEventArgs
        /// exposes PropertyName without a setter, so no handler can change the name another handler
        /// sees.
        /// </summary>
        public static readonly PropertyChangedEventArgs IsLoading = new PropertyChangedEventArgs(nameof(IsLoading));
        /// <summary>
        /// LastedSwVersionVisible and LatestSwVersion are spelled differently, and each argument
        /// matches only its own exact spelling.
        /// </summary>
        public static readonly PropertyChangedEventArgs LastedSwVersionVisible = new PropertyChangedEventArgs(nameof(LastedSwVersionVisible));
        public static readonly PropertyChangedEventArgs LatestSwVersion = new PropertyChangedEventArgs(nameof(LatestSwVersion));
        public static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs(nameof(Progress));
        /// <summary>
        /// The name is spelled PruductType, so only listeners looking for that exact spelling react
        /// to it.
        /// </summary>
        public static readonly PropertyChangedEventArgs PruductType = new PropertyChangedEventArgs(nameof(PruductType));
        public static readonly PropertyChangedEventArgs SerialNumber = new PropertyChangedEventArgs(nameof(SerialNumber));
        public static readonly PropertyChangedEventArgs SetCommand = new PropertyChangedEventArgs(nameof(SetCommand));
        public static readonly PropertyChangedEventArgs StrappingTableEnabled = new PropertyChangedEventArgs(nameof(StrappingTableEnabled));
        public static readonly PropertyChangedEventArgs UpgradeFirmwareCommand = new PropertyChangedEventArgs(nameof(UpgradeFirmwareCommand));
        public static readonly PropertyChangedEventArgs Url = new PropertyChangedEventArgs(nameof(Url));
        public static readonly PropertyChangedEventArgs Volume1 = new PropertyChangedEventArgs(nameof(Volume1));
        public static readonly PropertyChangedEventArgs Volume10 = new PropertyChangedEventArgs(nameof(Volume10));
        public static readonly PropertyChangedEventArgs Volume11 = new PropertyChangedEventArgs(nameof(Volume11));
        public static readonly PropertyChangedEventArgs Volume12 = new PropertyChangedEventArgs(nameof(Volume12));
        public static readonly PropertyChangedEventArgs Volume13 = new PropertyChangedEventArgs(nameof(Volume13));
        public static readonly PropertyChangedEventArgs Volume14 = new PropertyChangedEventArgs(nameof(Volume14));
        public static readonly PropertyChangedEventArgs Volume15 = new PropertyChangedEventArgs(nameof(Volume15));
        public static readonly PropertyChangedEventArgs Volume16 = new PropertyChangedEventArgs(nameof(Volume16));
        public static readonly PropertyChangedEventArgs Volume2 = new PropertyChangedEventArgs(nameof(Volume2));
        public static readonly PropertyChangedEventArgs Volume3 = new PropertyChangedEventArgs(nameof(Volume3));
        public static readonly PropertyChangedEventArgs Volume4 = new PropertyChangedEventArgs(nameof(Volume4));
        public static readonly PropertyChangedEventArgs Volume5 = new PropertyChangedEventArgs(nameof(Volume5));
        public static readonly PropertyChangedEventArgs Volume6 = new PropertyChangedEventArgs(nameof(Volume6));
        public static readonly PropertyChangedEventArgs Volume7 = new PropertyChangedEventArgs(nameof(Volume7));
        public static readonly PropertyChangedEventArgs Volume8 = new PropertyChangedEventArgs(nameof(Volume8));
        public static readonly PropertyChangedEventArgs Volume9 = new PropertyChangedEventArgs(nameof(Volume9));
        public static readonly PropertyChangedEventArgs VolumeHeader = new PropertyChangedEventArgs(nameof(VolumeHeader));
        /// <summary>
        /// nameof copies the identifier exactly, so the string keeps the lowercase spelling
        /// firstItem.
        /// </summary>
        public static readonly PropertyChangedEventArgs firstItem = new PropertyChangedEventArgs(nameof(firstItem));
    }
}
