/*
 * Turns an object into a name-to-value dictionary by reading its public properties and fields,
 * static ones included, through reflection.
 */
namespace torsaTix.Core.Helpers
{
    using System.Collections.Generic;
    using System.Linq;

    public static class ToDictionaryExtersion
    {
        public static Dictionary<string, object> ToDictionary(this object myObj)
        {
            // A null object throws at GetType; Union drops only pairs equal in both name and
            // value.
            return myObj
              .GetType().GetProperties()
              .Select(pi => new {
                  Name = pi.Name,
                  Value = pi.GetValue(myObj, null)
              })
              .Union(myObj.GetType().GetFields()
                  .Select(fi => new {
                      Name = fi.Name,
                      Value = fi.GetValue(myObj)
                  })
              )
              .ToDictionary(ks => ks.Name, vs => vs?.Value);
        }
    }
}
