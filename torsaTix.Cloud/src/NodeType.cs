/*
 * Declares three node kinds, with lowercase names: organization, system and sample.
 */
namespace torsaTix.Cloud
{
    public enum NodeType
    {
        organization, system, sample
    }
}
