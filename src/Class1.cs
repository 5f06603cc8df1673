/*
 * Builds and advances a small particle simulation: a cubic cell of 14 equal particles plus one
 * large, heavy particle moving along +Z. Creator fills a WorkingModel, Optimization builds
 * per-particle neighbor lists, Integrator advances velocities and then positions by one time step,
 * and OutputHelp appends each snapshot to a text file. FindNeighbors must run before
 * Integrator.Step, because RecalculateForces reads only those lists. Integrator treats the last
 * particle in the model as the impactor, so it must be added last.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ClassLibrary1
{
    /// <summary>
    /// Shared simulation parameters; D and a0 also serve as the energy and distance scales of the
    /// pair force in Integrator.
    /// </summary>
    public static class Const
    {
        public static readonly int D = 1;
        public static readonly int a0 = 1;
        /// <summary>
        /// The neighbor cutoff on the surface gap, 4 with a0 = 1.
        /// </summary>
        public static readonly int a_cut = 4*a0;
        public static readonly int n_wall_rows = 1;
        public static readonly int n_wall_col = 1;
        public static readonly int id_standart = 0;
        public static readonly int type_standart = 1;
        /// <summary>
        /// WorkingModel.Add uses these limits to reject particles and to detect duplicate
        /// positions.
        /// </summary>
        public static readonly double MinMass = 0.001;
        public static readonly double MinDist = 0.001;
        public static readonly double DefaultMass = 1.0;
        public static readonly double DefaultDiameter = 1.0;
        public static readonly double MaxTime = 80.0;
        public static readonly double dt = 0.004;
        public static readonly double BeginT = 0.0;
    }
    public class Optimization
    {
        /// <summary>
        /// Scans every pair i &lt; j and stores j in particle i's list when the surface gap is at
        /// most a_cut and neither particle is type 2. Each pair is therefore listed once, under its
        /// lower index, and the type-2 impactor is never listed.
        /// </summary>
        public void FindNeighbors(WorkingModel model)
        {
            for (int i = 0; i < model.size-1; i++)
                for (int j = i+1; j < model.size; j++) 
                {
                    Vector3D v = model.Particles[j].R - model.Particles[i].R;
                    double R = v.norma();
                    // The gap between surfaces, not the center distance. For example, centers 5
                    // apart with diameters 1 give r = 4, which is still within the cutoff.
                    double r = R - model.Particles[j].D / 2 - model.Particles[i].D / 2;        
                    if (r<=Const.a_cut && model.Particles[j].type!=2 && model.Particles[i].type != 2)
                        {
                            // Lists are only appended to here, so calling this again adds the same
                            // indexes again.
                            model.Particles[i]._indexes.Add(j);
                            model.Particles[i]._indexes_size++;
                        }
                }
        }
    }
    public class OutputHelp
    {
        /// <summary>
        /// Writes one snapshot as plain text: the time, the particle count, the box bounds, and one
        /// line per particle with id, type and raw coordinates.
        /// </summary>
        public void SaveCurrentConfiguration(WorkingModel model)
        {
                string str = "ITEM: TIMESTEP\r\n";
                str += model.Time + "\r\n";
                str += "ITEM: NUMBER OF ATOMS\r\n";
                str += model.size + "\r\n";

                str += "ITEM: BOX BOUNDS ps ps ps\r\n";
                // These bounds come from the model fields and default to 0..1 on each axis. Create
                // never changes them.
                str += model._x + " " + model.x_ + "\r\n";
                str += model._y + " " + model.y_ + "\r\n";
                str += model._z + " " + model.z_ + "\r\n";

                str += "ITEM: ATOMS id type xs ys zs\r\n";
                foreach (var item in model.Particles)
                {
                    str += item.id + " " + item.type + " " + item.R.X + " " + item.R.Y + " " + item.R.Z + "\r\n";
                }
                // Replacing commas with points keeps decimals readable when the current culture
                // formats numbers with a decimal comma. The file is appended to, so repeated calls
                // stack snapshots.
                System.IO.File.AppendAllText("WriteLine.txt", str.Replace(",", "."));
        }
    }
    public class Vector3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3D()
        {
            X=0.0; 
            Y=0.0; 
            Z=0.0;
        }
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        public override string ToString()
        {
            return "(" + X + "," + Y + "," + Z + ")";
        }
        /// <summary>
        /// Every operator returns a new vector and leaves its operands unchanged.
        /// </summary>
        public static Vector3D operator +(Vector3D v1, Vector3D v2) //"+" Векторная сумма
        {
            Vector3D res = new Vector3D();
            res.X = v1.X + v2.X;
            res.Y = v1.Y + v2.Y;
            res.Z = v1.Z + v2.Z;
            return res;
        }
        public static Vector3D operator -(Vector3D v1, Vector3D v2) //"-" Разность векторов
        {
            Vector3D res = new Vector3D();
            res.X = v1.X - v2.X;
            res.Y = v1.Y - v2.Y;
            res.Z = v1.Z - v2.Z;
            return res;
        }
        public static double operator *(Vector3D v1, Vector3D v2) //Скалярное произведение 
        {
            double res = v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
            return res;
        }
        public static Vector3D operator *(Vector3D v1, double a) //"*" Умножение на число справа
        {
            Vector3D res = new Vector3D();
            res.X = v1.X * a;
            res.Y = v1.Y * a;
            res.Z = v1.Z * a;
            return res;
        }
        public static Vector3D operator *(double a, Vector3D v1) //"*" Умножение на число слева
        {
            Vector3D res = new Vector3D();
            res.X = v1.X * a;
            res.Y = v1.Y * a;
            res.Z = v1.Z * a;
            return res;
        }
        public static Vector3D operator /(Vector3D v1, double a) //"/" Деление на число
        {
            Vector3D res = new Vector3D();
            res.X = v1.X / a;
            res.Y = v1.Y / a;
            res.Z = v1.Z / a;
            return res;
        }
        public double norma()
        {
            // The length is the square root of the vector's dot product with itself.
            return Math.Sqrt(this*this);
        }
    }
    public class Creator
    {
        /// <summary>
        /// Returns the 8 corners and 6 face centers of a cube with edge d and one corner at (X, Y,
        /// Z).
        /// </summary>
        private WorkingModel FCC(double X, double Y, double Z)
        {
            WorkingModel M = new WorkingModel();
            // With a0 = 1 and a diameter of 1, d = 2·√2 ≈ 2.83.
            double d = (Const.a0 + Const.DefaultDiameter) * Math.Sqrt(2.0);
            Particle p = new Particle(X, Y, Z);
            M.Add(p);
            Particle _p1 = new Particle(X + d, Y, Z);
            M.Add(_p1);
            Particle _p2 = new Particle(X + d, Y + d, Z);
            M.Add(_p2);
            Particle _p3 = new Particle(X, Y + d, Z);
            M.Add(_p3);
            Particle _p4 = new Particle(X, Y, Z + d);
            M.Add(_p4);
            Particle _p5 = new Particle(X + d, Y, Z + d);
            M.Add(_p5);
            Particle _p6 = new Particle(X + d, Y + d, Z + d);
            M.Add(_p6);
            Particle _p7 = new Particle(X, Y + d, Z + d);
            M.Add(_p7);
            // The next six particles are the face centers, taken in pairs: the two Z faces, then
            // the two Y faces, then the two X faces.
            Particle _p8 = new Particle(X + d * 0.5, Y + d * 0.5, Z);
            M.Add(_p8);
            Particle _p9 = new Particle(X + d * 0.5, Y + d * 0.5, Z + d);
            M.Add(_p9);
            Particle _p11 = new Particle(X + d * 0.5, Y, Z + d * 0.5);
            M.Add(_p11);
            Particle _p12 = new Particle(X + d * 0.5, Y + d, Z + d * 0.5);
            M.Add(_p12);
            Particle _p13 = new Particle(X, Y + d * 0.5, Z + d * 0.5);
            M.Add(_p13);
            Particle _p14 = new Particle(X + d, Y + d * 0.5, Z + d * 0.5);
            M.Add(_p14);
            return M;
        }

        /// <summary>
        /// Tiles cubic cells, shifting each column by d along X and each row by d along Y. Corners
        /// shared between cells are dropped by WorkingModel.Add's duplicate check. With 1×1 cells
        /// this yields 14 particles, then the impactor becomes number 15.
        /// </summary>
        public WorkingModel Create()
        {
            WorkingModel M = new WorkingModel();
            for (int i = 0; i < Const.n_wall_rows; i++)
                for (int j = 0; j < Const.n_wall_col; j++)
                {
                    double d = (Const.a0 + Const.DefaultDiameter) * Math.Sqrt(2.0);
                    M.Add(FCC(0.0 + d * j, 0.0 + d * i, 0.0));
                }
            // The impactor has diameter 16 and mass 530 and moves at +3 along Z. It must be added
            // last, because RecalculateForces treats index size-1 as this particle.
            Particle impactor = new Particle(56, 59, -8.6);
            impactor.type = 2;
            impactor.D = 16 * Const.DefaultDiameter;
            impactor.M = 530 * Const.DefaultMass;
            impactor.V.Z = 3;
            M.Add(impactor);
            return M;
        }
    }
    public class Integrator
    {
        private WorkingModel _model;
        /// <summary>
        /// Forces update velocities first, then positions move with those new velocities, so each
        /// step is a semi-implicit Euler step.
        /// </summary>
        public WorkingModel Step(WorkingModel model)
        {
            _model = model;
            RecalculateForces();
            RecalculateCoordinates();
            _model.Time += Const.dt;
            return _model;
        }

        /// <summary>
        /// Applies the pair force to every pair with z = a0, the impactor included, without using
        /// the neighbor lists.
        /// </summary>
        public void RecalculateForces_WithoutList()
        {
            for (int i = 0; i < _model.size - 1; i++)
                for (int j = i + 1; j < _model.size; j++)
                {
                    Vector3D v = _model.Particles[j].R - _model.Particles[i].R;
                    double R = v.norma();
                    double r = R - _model.Particles[j].D / 2 - _model.Particles[i].D / 2;
                    Vector3D e = v / v.norma();
                    double epsilon = Const.D, z = Const.a0;
                    // This is the derivative of a 12-6 potential whose minimum lies at gap r = z.
                    // With epsilon = 1 and z = 1, a gap of 1 gives zero force. A gap of 0.5 gives
                    // 12·(2^13 − 2^7) = 96768, and that positive value pushes the pair apart.
                    Vector3D F = 12 * epsilon / z * (Math.Pow(z / r, 13) - Math.Pow(z / r, 7)) * e;
                    // The force is applied directly as a velocity change of F·dt/M. Equal and
                    // opposite kicks keep the total momentum unchanged.
                    _model.Particles[i].V += -1.0 * F * (Const.dt) * (1.0 / _model.Particles[i].M);
                    _model.Particles[j].V += F * (Const.dt)*(1.0 / _model.Particles[j].M);
                }
        }
        public void RecalculateForces()
        {
            // The loop stops before size-1, so the impactor is never the i of a pair. It only
            // receives forces from the block below.
            for (int i = 0; i < _model.size-1; i++)
            {
                for (int j = 0; j < _model.Particles[i]._indexes_size; j++)
                {
                    // Particle i's list holds only higher indexes, so each listed pair gets its
                    // force once per step.
                    int k = _model.Particles[i]._indexes[j];
                    Vector3D v = _model.Particles[k].R - _model.Particles[i].R;
                    double R = v.norma();
                    double r = R - _model.Particles[k].D / 2 - _model.Particles[i].D / 2;
                    Vector3D e = v / v.norma();
                    double epsilon = Const.D, z = Const.a0;
                    Vector3D F = 12 * epsilon / z * (Math.Pow(z / r, 13) - Math.Pow(z / r, 7)) * e;
                    _model.Particles[i].V += -1.0 * F * (Const.dt) * (1.0 / _model.Particles[i].M);
                    _model.Particles[k].V += F * (Const.dt) * (1.0 / _model.Particles[k].M);
                }
                //Стенка без списка соседей
                int n = _model.size - 1;
                // Every lattice particle interacts with the impactor on every step, whatever the
                // distance between them.
                Vector3D v2 = _model.Particles[n].R - _model.Particles[i].R;
                double R2 = v2.norma();
                double r2 = R2 - _model.Particles[n].D / 2 - _model.Particles[i].D / 2;
                Vector3D e2 = v2 / v2.norma();
                // A length scale of 0.2·a0 places the force's zero at a gap of 0.2, which lets the
                // impactor come closer than lattice neighbors do.
                double epsilon2 = Const.D, z2 = Const.a0 * 0.2;
                Vector3D F2 = 12 * epsilon2 / z2 * (Math.Pow(z2 / r2, 13) - Math.Pow(z2 / r2, 7)) * e2;
                _model.Particles[i].V += -1.0 * F2 * (Const.dt) * (1.0 / _model.Particles[i].M);
                _model.Particles[n].V += F2 * (Const.dt) * (1.0 / _model.Particles[n].M);
            }
        }
        /// <summary>
        /// Moves each particle by V·dt, using the velocities the force pass has just updated.
        /// </summary>
        public void RecalculateCoordinates()
        {     
            for (int i = 0; i < _model.size; i++)
            {
                _model.Particles[i].R +=  _model.Particles[i].V * Const.dt;
            }
        }
    }
    public class WorkingModel
    {
        private List<Particle> _particles = new List<Particle>();
        /// <summary>
        /// Each read returns a new array that holds the same Particle objects. Changes to elements
        /// therefore persist, but adding or removing through the array does not.
        /// </summary>
        public Particle[] Particles
        {
            get
            {
                return _particles.ToArray();
            }
        }
        /// <summary>
        /// Kept equal to the list count by Add. The loops in this code rely on it.
        /// </summary>
        public int size = 0;
        public double _x = 0.0, x_ = 1.0, _y = 0.0, y_ = 1.0, _z = 0.0, z_ = 1.0;
        public double Time = Const.BeginT;
        /// <summary>
        /// Throws if the mass or diameter is below its minimum. Silently skips a particle that lies
        /// within MinDist of an existing one.
        /// </summary>
        public void Add(Particle p)
        {
            bool FirstTime = true;
            if (p.M < Const.MinMass)
                throw new Exception("Invalid Mass");
            if (p.D < Const.MinDist)
                throw new Exception("Invalid Diameter");
            foreach (var p2 in _particles)
                if ((p2.R - p.R).norma() < Const.MinDist)
                {
                    FirstTime = false;
                }
            if (FirstTime)
            {
                _particles.Add(p);
                size++;
                // Ids start at 1, because size has already been incremented.
                p.id = size;
            }
        }
        /// <summary>
        /// Adds the same Particle objects, not copies, and Add renumbers their ids in this model.
        /// </summary>
        public void Add(WorkingModel _model)
        {
            for (int i = 0; i < _model.size; i++)
            {

                Add(_model.Particles[i]);
            }
        }

    }
    public class Particle
    {
        /// <summary>
        /// _indexes holds indexes of higher-numbered neighbors in the model's particle order,
        /// filled by FindNeighbors. _indexes_size counts them.
        /// </summary>
        public int _indexes_size = 0;
        public List<int> _indexes = new List<int>(); 
        public int type;
        public int id;
        public double M { get; set; }
        public double D { get; set; }
        public Vector3D V { get; set; }
        public Vector3D R { get; set; }
        public Vector3D F { get; set; }
        public Particle(double x, double y, double z)
        {
            id = Const.id_standart;
            type = Const.type_standart;
            R = new Vector3D(x, y, z);
            F = new Vector3D();
            V = new Vector3D();
            M = Const.DefaultMass;
            D = Const.DefaultDiameter;
        }
        /// <summary>
        /// Changes the existing position vector in place and returns this particle so calls can be
        /// chained.
        /// </summary>
        public Particle Set(double x, double y, double z)
        {
            R.X = x;
            R.Y = y;
            R.Z = z;
            return this;
        }

    }

}
