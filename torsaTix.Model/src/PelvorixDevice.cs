/*
 * Declares a class with no fields and only an empty parameterless constructor.
 */
using torsaTix.Model;

namespace torsaTix.Model
{
    public class PelvorixDevice
    {
        public PelvorixDevice()
        {
        }
    }
}
