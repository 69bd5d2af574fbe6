/*
 * Defines three Probe subclasses; each constructor only forwards name and id to the base, so every
 * added public field keeps its default value until a caller assigns it.
 */
namespace torsaTix.Model
{
    public class ST500 : Probe
    {
        public string DiagCondition;
        /// <summary>
        /// Stays 0 until assigned, because the constructor does not set it.
        /// </summary>
        public float EstimatedPtsa;
        public string ColorOrTurbidity;

        public ST500System system;
        public ST500PtsaParameter ptsa;

        public ST500(string name, ProductId id) : base(name, id)
        {

        }
    }
    
    public class ST711 : Probe
    {
        public PhParam PhParam;
        public OrpParam OrpParam;

        public ST711(string name, ProductId id) : base(name, id)
        {

        }
    }
    
    public class ST720 : Probe
    {
        public CalSetting CalSetting;

        public ST720(string name, ProductId id) : base(name, id)
        {

        }
    }
}
