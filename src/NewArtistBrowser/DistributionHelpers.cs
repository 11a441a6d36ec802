/*
 * Provides the layout helpers for the artist browser. EllipsisData holds the maximum and minimum
 * radii of an ellipse, and GuiData bundles the centre, the ellipses and the line widths used when
 * laying out artists. SimetricPositionsDistributor orders n slots around a circle so that each
 * slot picked next is as far as possible from those already picked. Any prefix of the order is
 * then spread roughly evenly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace NewArtistBrowser
{
    struct EllipsisData
    {
        public double maxRadiusX, maxRadiusY, minRadiusX, minRadiusY;
        public EllipsisData(double maxX, double maxY, double minX, double minY)
        {
            maxRadiusX = maxX;
            maxRadiusY = maxY;
            minRadiusX = minX;
            minRadiusY = minY;
        }
    }
    
    //class for holding variables typically changed during GUI resizing
    class GuiData
    {
        public double centerX;
        public double centerY;
        public EllipsisData positionEllipsis;
        public EllipsisData imagesEllipsis;
        public double minLineWidth = 1;
        public double maxLineWidth = 20;
        public GuiData(double centerX, double centerY, EllipsisData positionEllipsis, EllipsisData imagesEllipsis)
        {
            this.centerX = centerX;
            this.centerY = centerY;
            this.positionEllipsis = positionEllipsis;
            this.imagesEllipsis = imagesEllipsis;
        }
    }

    class SimetricPositionsDistributor
    {
        public SimetricPositionsDistributor() { }

        /// <summary>
        /// Skips taken slots, marked -1, and returns the lowest index on ties. If every slot is
        /// taken it returns 0.
        /// </summary>
        private int getMinValuePos(int[] array)
        {
            int pos = 0;
            int val = int.MaxValue;
            for(int i=0;i<array.Length;i++)
            {
                if (array[i] != -1 && array[i] < val)
                {
                    pos = i;
                    val = array[i];
                }
            }
            return pos;
        }

        //distance is measured in slots number,
        //we use it to create pairs in order of ascending distance,
        //and take the one from bottom, then repeat until everything's set
        private int getInvDistSquare(int pos1, int pos2, int posCount)
        {
            // Uses the shorter way round the circle, d = min(a, b), and returns (n/2 - d)^2, which
            // is larger for closer slots. With n = 8, slots 1 and 7 give a = 6, b = 2 and a result
            // of (4-2)^2 = 4.
            if (pos1 > pos2) return getInvDistSquare(pos2, pos1, posCount);
            int a = pos2 - pos1;
            int b = pos1 + posCount - pos2;
            if (a > b)
                return (posCount / 2 - b) * (posCount / 2 - b);
            return (posCount / 2 - a) * (posCount / 2 - a);
        }

        /// <summary>
        /// Returns the slot order for the given count, or an empty array for 0. With 4 slots it
        /// first picks 0, which adds penalties 1, 0, 1 to slots 1-3. It then picks 2, which adds 1
        /// more to slots 1 and 3. Both are now at 2, so the tie goes to 1, then 3, giving [0, 2, 1,
        /// 3].
        /// </summary>
        public int[] calculatePositions(int positions)
        {
            int[] ret = new int[positions];
            int[] placesVals = new int[positions];
            
            for (int i = 0; i < positions; i++)
                placesVals[i] = 0;


            for (int j = 0; j < positions; j++)
            {
                int pos = getMinValuePos(placesVals);
                ret[j] = pos;
                // Marks the slot as taken so it is never picked again or penalized further.
                placesVals[pos] = -1;
                for (int i = 0; i < positions; i++)
                {
                    if( placesVals[i] != -1)
                    placesVals[i] += getInvDistSquare(i, pos, positions);
                }
            }
            return ret;
        }
    }
}
