/*
 * Builds TraitTree instances from JSON text or from a UTF-8 stream, and walks a tree's traits
 * depth-first starting at Root.
 */
using App.Strings;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Text;

namespace MetaUI
{
    // Loads trait trees from JSON and walks their branches
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public static class ReferenceHelper
    {
        public static TraitTree LoadTree( Stream stream )
        {
            // Disposing the reader at the end of this block also closes the stream that was passed
            // in.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return LoadTree(reader.ReadToEnd());
            }
        }

        public static TraitTree LoadTree( string content)
        {
            // Null content is replaced by a StringTable default before parsing.
            var result = JsonConvert.DeserializeObject<TraitTree>(content ?? StringTable.GetString43());
            return result;
        }
        public static void MergeReferences( TraitTree tree )
        {
            MergeBranch( tree, tree.Root );  
        }

        private static void MergeBranch(TraitTree tree, Trait meta)
        {
            // A null trait, or a trait without children, ends recursion on that branch.
            if (meta?.Children == null)
            {
                return;
            }

            foreach (var child in meta.Children)
            {
                MergeBranch(tree, child);
            }
        }
    }
}
