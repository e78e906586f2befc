/*
 * Holds a trait hierarchy under Root, together with lists of reference and script names, and can
 * write itself as JSON. MergeTraits grafts another tree's top-level traits under a chosen parent,
 * which defaults to this tree's Root.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Xml.Serialization;

namespace MetaUI
{
    // This class contains references and scripts to include, and a root trait with child traits.
    // TraitTree object can be serialized to and deserialized from JSON.
    
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class TraitTree
    {
        [XmlElement("References")]
        public List<string> References = new List<string>();
        public List<string> Javascripts = new List<string>();
        public Trait Root { get; set; }

        [XmlIgnore]
        public MetaSettings Settings;

        [XmlIgnore]
        public string Name { get; set; }

        public TraitTree()
        {
        }

        public override string ToString()
        {
            return this.Name;
        }

        public void MergeTraits(TraitTree other, Trait newParent, bool includeNewRoot)
        {


            if (newParent == null)
            {
                newParent = Root;
            }

            // other.Root and its Children must both be non-null. Each child is added by reference
            // through AddChild, so both trees then hold the same Trait objects.
            foreach (var child in other.Root.Children)
            {
                newParent.AddChild( child );        
            }
        }

        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
