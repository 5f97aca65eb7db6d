/*
 * Holds one angle in degrees and derives radians on each read and write. New instances come from
 * the static factories and the arithmetic operators, because the value constructor is private.
 * Normalization, range tests and arc tests all pass the stored degrees to CadMath helpers.
 * NormalizeArcAngle changes the two angles it is given, so callers sharing those instances see the
 * change.
 */
using System;

namespace CadMath2D
{
    public class Angle : ICloneable
    {
        double _deg;            // Angle in Degrees (default unit)

        public double Deg
        {                       // Angle in Degrees (default unit)
            get { return _deg; }
            set { _deg = value; }
        }
        public double Rad
        {                       // Angle in Radians
            // Converts on each access; for example, 90 degrees reads as 90/180*π = π/2, and
            // setting π stores 180.
            get { return _deg / 180d * Math.PI; }
            set { _deg = 180d * value / Math.PI; }
        }

        // Constructors and destructors 
        public Angle() { }

        public override string ToString() { return "(" + _deg + ")"; }

        // Operations on the class
        public void Set(Angle angle) { _deg = angle._deg; }
        /// <summary>
        /// The only field is a double, so the clone is fully independent of the original.
        /// </summary>
        public Angle Copy() { return (Angle)MemberwiseClone(); }
        public object Clone() { return Copy(); }
        public bool IsZero() { return CadMath.FloatEQ(_deg, 0); }
        public bool IsFinite() { return Double.IsFinite(_deg); }
        public void Normalize() { _deg = CadMath.NormalizeAngle360(_deg); }   // sets the Angle between 0 <= angle < 360
        /// <summary>
        /// Unlike Normalize, this leaves the instance unchanged and returns a new one.
        /// </summary>
        public Angle NormalizeAngle() { return new(CadMath.NormalizeAngle360(_deg)); }   // returns the Angle between 0 <= angle < 360
        public bool IsAngleContained(Angle minAngle, Angle maxAngle) { return CadMath.IsAngleContained(minAngle._deg, maxAngle._deg, this._deg); }

        // Tests if a given angle is contained in an arc (precondition: this._deg >= 0, sweep._deg>=0)
        public bool IsAngleContainedInArc(Angle start, Angle sweep) { return CadMath.IsAngleContainedInArc(start._deg, sweep._deg, this._deg); }

        // normalizes the start and sweep pair - checks if sweep is positive (anti-clockwise) and if not, reverses the arc
        public static bool NormalizeArcAngle(Angle start, Angle sweep)
        {
            // For example, start 30 with sweep -90 becomes start -60, then normalized into one
            // turn, with sweep 90, covering the same arc anticlockwise; the return value reports
            // whether this reversal happened.
            if (CadMath.FloatLT(sweep.Deg, 0))
            {
                start.Set(start + sweep);
                start.Normalize();
                sweep.Set(-sweep);
                sweep.Normalize();
                return true;
            } else
            {
                start.Normalize();
                sweep.Normalize();
                return false;
            }
        }

        // Class specific static methods
        public static Angle FromDeg(double deg) { return new Angle(deg); }
        public static Angle FromRad(double rad) { return new Angle(180d * rad / Math.PI); }
        /// <summary>
        /// Atan2 yields -π..π, so results lie in -180..180 and are not normalized; a vector of
        /// (0,0) gives 0.
        /// </summary>
        public static Angle FromVector(double x, double y) { return FromRad(Math.Atan2(y, x)); }

        // operators on angles
        public static Angle operator +(Angle a) { return a; }
        public static Angle operator -(Angle a) { return new Angle(-a.Deg); }
        public static Angle operator +(Angle a1, Angle a2) { return new Angle(a1._deg + a2._deg); }
        public static Angle operator -(Angle a1, Angle a2) { return new Angle(a1._deg - a2._deg); }
        public static Angle operator *(Angle a, double b) { return new Angle(a._deg * b); }
        public static Angle operator /(Angle a, double b) { return new Angle(a._deg  / b); }

        // NON Public constructors
        private Angle(double deg)
        {  
            _deg = deg; 
        }
    }
}
