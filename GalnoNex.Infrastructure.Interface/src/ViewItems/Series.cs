using System.Collections.Generic;
using System.Drawing;

namespace GalnoNex.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// The points of one chart line with its caption and color.
    /// </summary>
    public class Series
    {
        public string Caption { get; set; }
        public Color Color { get; set; }
        public List<ChartPoint> ChartPoints { get; } = new List<ChartPoint>();
    }

    public class ChartPoint
    {
        public float XValue { get; set; }
        public string YArray { get; set; }
    }
}
