namespace torsaTix.Model
{
    /// <summary>
    /// A probe as it is uploaded for diagnosis (serialised to JSON).
    /// </summary>
    public class Probe
    {
        public Probe(string name, ProductId id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }
        public ProductId Id { get; set; }
        public string Comment { get; set; }
    }
}
