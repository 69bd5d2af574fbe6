/*
 * Declares a sealed attribute with two public boolean fields, both false unless set.
 */
using System;

namespace torsaTix.Cloud
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
