/*
 * Gives each string id a colour from a fixed five-colour palette, picking it on the first lookup
 * of that id and returning the same colour on every later lookup.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace LabBench.Runner
{
    public class ColorScheme
    {
        static ColorScheme()
        {
            scheme = new List<Color>();
            scheme.Add(Color.DarkBlue);
            scheme.Add(Color.DarkRed);
            scheme.Add(Color.DarkGreen);
            scheme.Add(Color.DarkMagenta);
            scheme.Add(Color.Cyan);
        }

        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private static readonly List<Color> scheme;

        public ColorScheme()
        {
        }

        public Color this[string id]
        {
            get
            {
                if (!colors.ContainsKey(id))
                    colors.Add(id, this.AllocateColor());

                return colors[id];
            }
        }

        private Color AllocateColor()
        {
            // Uses the count before the new id is stored, so the first id gets index 1 (DarkRed),
            // the fifth wraps to index 0 (DarkBlue) and the sixth repeats DarkRed.
            return scheme[(colors.Count + 1) % scheme.Count];
        }
    }
}
