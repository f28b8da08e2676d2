using System;
using System.Windows.Forms;
using PrideRel;

namespace NordeLix
{
    public class math_audio
    {
        public double db_from_dbFs(double value, double value_fullscale)
        {
            // Half of full scale gives about -6.02 dB; a zero value gives negative infinity.
            return (20 * Math.Log10(value / value_fullscale));
        }
    }
}
