using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>A grid column as the web client draws it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ColumnDefDTO
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; } = true;

        public static ColumnDefDTO FromColumnDef(ColumnDef def)
        {
            if (def == null)
                return null;
            return new ColumnDefDTO
            {
                Name = def.Name,
                Title = def.Caption,
                Width = (int)def.Width,
                Visible = def.Visible,
            };
        }
    }
}
