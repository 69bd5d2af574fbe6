/*
 * Attribute holding a resource key that Name looks up through the model's ResourceManager on every
 * read; ProductIdExtension.GetReleaseName returns that text for a product id.
 */
using System;
using System.Text;

namespace torsaTix.Model
{
    using Model.Resource;
    public class ReleaseNoteAttribute : Attribute
    {
        private string _name;
        public ReleaseNoteAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return Model.Resource.Resource.ResourceManager.GetString(_name); }
        }
    }
}
