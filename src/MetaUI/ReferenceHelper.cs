using System;
using System.Linq;
using Newtonsoft.Json;

namespace MetaUI
{
    /// <summary>
    /// Reads trait files (the JSON form of a TraitTree) and resolves the references inside a
    /// tree.
    /// </summary>
    public static class ReferenceHelper
    {
        public static TraitTree LoadTree(string text)
        {
            var tree = JsonConvert.DeserializeObject<TraitTree>(text);
            tree.Bind(tree.Root, null);
            return tree;
        }

        /// <summary>
        /// A trait of Type "Reference" takes copies of the children of the trait its Content
        /// names, so one group of traits can be shown in several places.
        /// </summary>
        public static void MergeReferences(TraitTree tree)
        {
            Merge(tree, tree.Root);
        }

        static void Merge(TraitTree tree, Trait trait)
        {
            if (trait?.Children == null)
            {
                return;
            }
            foreach (var child in trait.Children.ToList())
            {
                if (string.Equals(child.Type, "Reference", StringComparison.OrdinalIgnoreCase))
                {
                    var source = tree.Root.GetByName(child.Content);
                    if (source?.Children != null)
                    {
                        foreach (var copy in source.Children)
                        {
                            child.AddChild(JsonConvert.DeserializeObject<Trait>(JsonConvert.SerializeObject(copy)));
                        }
                    }
                }
                Merge(tree, child);
            }
            tree.Bind(trait, trait.Parent);
        }
    }
}
