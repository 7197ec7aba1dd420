/*
 * Holds a prescription as two Power values, OS and OD, plus one IPD value; each Power pairs three
 * fields with a float pupil diameter.
 */
namespace Dorvetec.Trinethra.Data
{
    public class GlassPrescription
    {
        public Power OS { get; set; }

        public Power OD { get; set; }

        public double IPD { get; set; }
    }

    public class Power
    {
        public double S { get; set; }

        public double C { get; set; }

        public int A { get; set; }

        public float PupilDiameter { get; set; }
    }
}
