/*
 * Describes a named vertical band with a start offset and a height, and derives its end offset as
 * start plus height.
 */
using MovieMaker.Models.CustomerListBoxModel;

namespace MovieMaker.MaterialModule.Models
{
    public class GroupViewItemModel
    {
        public string Name { get; set; }

        public double Height { get; set; }

        public double StartOffSetY { get; set; }

        public double EndOffSetY { get { return StartOffSetY + Height; } }
    }
}
