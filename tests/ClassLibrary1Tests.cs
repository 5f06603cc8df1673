/*
 * Checks the particle simulation in the order the example program uses it: Creator builds a
 * 15-particle model, Optimization fills each particle's neighbor list, Integrator advances it by
 * Const.dt, and OutputHelp appends a text snapshot. Several tests build small WorkingModels by
 * hand to pin down Add's rejections, the neighbor cut and the force formula. The last tests read
 * WriteLine.txt back, including after one run of the whole example program.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ClassLibrary1;
using Xunit;

namespace ClassLibrary1.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Create_BuildsOneFccCellAndTheImpactorLast()
        {
            Particle[] p = new Creator().Create().Particles;
            // The first 14 entries are the type-1 cell particles, numbered 1 to 14, and the
            // impactor comes last.
            Assert.Equal(15, p.Length);
            for (int i = 0; i < 14; i++)
            {
                Assert.Equal(1, p[i].type);
                Assert.Equal(i + 1, p[i].id);
            }
            double d = 2 * Math.Sqrt(2.0);
            Assert.Equal(d, p[1].R.X);
            // The surface gap between particles 0 and 8 is their centre distance less one
            // diameter, and it must equal a0 to 9 digits.
            Assert.Equal(Const.a0, (p[8].R - p[0].R).norma() - Const.DefaultDiameter, 9);
            Particle impactor = p[14];
            // The tuple compares five impactor fields at once: type 2, diameter 16, mass 530,
            // speed 3 along +Z, and id 15 as the last id.
            Assert.Equal((2, 16.0, 530.0, 3.0, 15), (impactor.type, impactor.D, impactor.M, impactor.V.Z, impactor.id));
        }

        [Fact]
        public void Add_Model_ReaddsItsParticlesWithThisModelsIds()
        {
            WorkingModel part = new WorkingModel();
            part.Add(new Particle(0, 0, 0));
            part.Add(new Particle(5, 0, 0));
            WorkingModel model = new WorkingModel();
            model.Add(new Particle(10, 0, 0));
            // Adding a model appends its particles after the existing ones and renumbers them from
            // this model's count, so they get ids 2 and 3.
            model.Add(part);
            Assert.Equal(3, model.size);
            Assert.Equal(new[] { 1, 2, 3 }, model.Particles.Select(x => x.id));
            Assert.Equal(5, model.Particles[2].R.X);
        }

        [Fact]
        public void Add_RejectsBadMassAndDiameter_DropsACloseParticle()
        {
            WorkingModel model = new WorkingModel();
            model.Add(new Particle(0, 0, 0));
            // A mass or diameter of 0.0005 raises a plain Exception, and the test compares its
            // message.
            Particle light = new Particle(3, 0, 0) { M = 0.0005 };
            Assert.Equal("Invalid Mass", Assert.Throws<Exception>(() => model.Add(light)).Message);
            Particle thin = new Particle(3, 0, 0) { D = 0.0005 };
            Assert.Equal("Invalid Diameter", Assert.Throws<Exception>(() => model.Add(thin)).Message);
            // A particle 0.0005 from an existing one is not an error: Add skips it, size stays 1,
            // and its id keeps the default 0.
            Particle close = new Particle(0, 0, 0.0005);
            model.Add(close);
            Assert.Equal(1, model.size);
            Assert.Equal(0, close.id);
        }
    }

    public class NeighborTests
    {
        [Fact]
        public void FindNeighbors_StoresEachPairOnceOnTheLowerIndex()
        {
            WorkingModel model = new Creator().Create();
            new Optimization().FindNeighbors(model);
            Particle[] p = model.Particles;
            for (int i = 0; i < p.Length; i++)
            {
                Assert.Equal(p[i]._indexes.Count, p[i]._indexes_size);
                // Every stored index lies above its owner and below 14, so the impactor at index
                // 14 never appears in any list.
                Assert.All(p[i]._indexes, k => Assert.True(k > i && k < 14));
            }
            // 91 is 14·13/2, so every pair of the 14 cell particles falls inside the cut.
            Assert.Equal(91, p.Sum(x => x._indexes_size));
        }

        [Fact]
        public void FindNeighbors_LeavesOutPairsBeyondTheCutAndType2()
        {
            WorkingModel model = new WorkingModel();
            model.Add(new Particle(0, 0, 0));
            model.Add(new Particle(5, 0, 0));
            // far is added at X 1.5 and then moved with Set to Y 5.5, and FindNeighbors uses that
            // later position.
            Particle far = new Particle(1.5, 0, 0);
            model.Add(far);
            far.Set(0, 5.5, 0);
            model.Add(new Particle(0, 0, 2) { type = 2 });
            new Optimization().FindNeighbors(model);
            Particle[] p = model.Particles;
            // The pair 5 apart is kept and the pair 5.5 apart is dropped, so the cut on centre
            // distance lies between them; the type-2 particle is skipped even though it is only 2
            // away.
            Assert.Equal(new[] { 1 }, p[0]._indexes);
            Assert.All(p.Skip(1), x => Assert.Empty(x._indexes));
        }
    }

    public class IntegratorTests
    {
        private static WorkingModel Pair()
        {
            WorkingModel model = new WorkingModel();
            model.Add(new Particle(0, 0, 0));
            model.Add(new Particle(1.5, 0, 0));
            return model;
        }

        private static double Impulse(double gap, double z)
        {
            // The force 12/z·((z/gap)^13 − (z/gap)^7) times dt is the velocity change the tests
            // expect from one step, with gap measured between surfaces.
            return 12 / z * (Math.Pow(z / gap, 13) - Math.Pow(z / gap, 7)) * Const.dt;
        }

        [Fact]
        public void Step_PushesAClosePairApartAndTheLastParticleActsAsTheWall()
        {
            WorkingModel model = Pair();
            new Optimization().FindNeighbors(model);
            model = new Integrator().Step(model);
            Particle[] p = model.Particles;
            // The last particle gets two terms at the same 0.5 surface gap (centres 1.5 apart):
            // one with scale a0 and a wall term with 0.2·a0.
            Assert.Equal(Impulse(0.5, Const.a0) + Impulse(0.5, 0.2 * Const.a0), p[1].V.X, 6);
            Assert.Equal(-p[1].V.X, p[0].V.X);
            // Positions move by the new velocity times dt, so a step updates velocities before
            // positions.
            Assert.Equal(p[0].V.X * Const.dt, p[0].R.X);
            Assert.Equal(1.5 + p[1].V.X * Const.dt, p[1].R.X);
            Assert.Equal(Const.dt, model.Time);
        }

        [Fact]
        public void RecalculateForcesWithoutList_GivesEveryPairTheSameImpulse()
        {
            WorkingModel model = Pair();
            Integrator integrator = new Integrator();
            // The pair runs without FindNeighbors and Step's return value is dropped, so p reads
            // the particles of the model passed in.
            integrator.Step(model);
            Particle[] p = model.Particles;
            double v0 = p[0].V.X, v1 = p[1].V.X;
            // The call takes no argument and works on the model from the last Step, so Step must
            // run first.
            integrator.RecalculateForces_WithoutList();
            double gap = p[1].R.X - p[0].R.X - Const.DefaultDiameter;
            // Only the a0 term is applied here, with no 0.2·a0 wall term, and particle 0 gets the
            // equal and opposite change.
            Assert.Equal(Impulse(gap, Const.a0), p[1].V.X - v1, 6);
            Assert.Equal(v1 - p[1].V.X, p[0].V.X - v0, 9);
        }
    }

    public class Vector3DTests
    {
        private static void AssertVector(double x, double y, double z, Vector3D v)
        {
            Assert.Equal((x, y, z), (v.X, v.Y, v.Z));
        }

        [Fact]
        public void Operators_AndNorma()
        {
            Vector3D a = new Vector3D(1, 2, 3), b = new Vector3D(4, 5, 6);
            // Between two vectors * is the dot product (4+10+18=32); with a number it scales from
            // either side, and norma is the Euclidean length (√169 = 13).
            AssertVector(5, 7, 9, a + b);
            AssertVector(3, 3, 3, b - a);
            Assert.Equal(32, a * b);
            AssertVector(2, 4, 6, a * 2);
            AssertVector(2, 4, 6, 2 * a);
            AssertVector(2, 2.5, 3, b / 2);
            Assert.Equal(13, new Vector3D(3, 4, 12).norma());
        }
    }

    // Both tests write WriteLine.txt in the working folder, so they share one class and never run at once.
    public class WriteLineTests
    {
        [Fact]
        public void SaveCurrentConfiguration_AppendsSnapshotsWithDotsUnderRuRu()
        {
            File.Delete("WriteLine.txt");
            // One step from the created state gives time 0.004 and impactor z −8.6 + 3·0.004 =
            // −8.588, as checked below.
            WorkingModel model = new Integrator().Step(new Creator().Create());
            CultureInfo culture = CultureInfo.CurrentCulture;
            // ru-RU writes decimals with a comma, yet the snapshot must still contain dots, so the
            // culture is swapped in and restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                new OutputHelp().SaveCurrentConfiguration(model);
                new OutputHelp().SaveCurrentConfiguration(model);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            string[] lines = File.ReadAllLines("WriteLine.txt");
            // Each snapshot is 9 header lines plus one line per particle, 24 for 15 particles; two
            // calls give 48 lines in identical halves, so saving appends.
            Assert.Equal(48, lines.Length);
            Assert.Equal(new[] { "ITEM: TIMESTEP", "0.004", "ITEM: NUMBER OF ATOMS", "15", "ITEM: BOX BOUNDS ps ps ps",
                "0 1", "0 1", "0 1", "ITEM: ATOMS id type xs ys zs" }, lines.Take(9));
            Assert.Equal(lines.Take(24), lines.Skip(24));
            // Coordinates are written as plain model values despite the xs ys zs header and the 0
            // 1 box bounds.
            string[] impactor = lines[23].Split(' ');
            Assert.Equal(new[] { "15", "2", "56", "59" }, impactor.Take(4));
            Assert.Equal(-8.588, double.Parse(impactor[4], CultureInfo.InvariantCulture), 9);
        }

        [Fact]
        public void Example_RunsToMaxTimeWithTheCellBound()
        {
            File.Delete("WriteLine.txt");
            // Runs the example's top-level program through its entry point with an empty argument
            // array.
            System.Reflection.Assembly.Load("example").EntryPoint.Invoke(null, new object[] { new string[0] });
            string[] lines = File.ReadAllLines("WriteLine.txt");
            // With a snapshot every 250 steps, 80 blocks means the loop ran at least 20000 steps
            // and fewer than 20250.
            Assert.Equal(80, lines.Count(x => x == "ITEM: TIMESTEP"));
            double[][] last = lines.Skip(lines.Length - 15)
                .Select(x => x.Split(' ').Select(y => double.Parse(y, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            // The last block starts 24 lines from the end, so its TIMESTEP value is 23 from the
            // end and its atom lines are the final 15.
            double time = double.Parse(lines[lines.Length - 23], CultureInfo.InvariantCulture);
            Assert.True(time >= Const.MaxTime);
            Particle[] start = new Creator().Create().Particles;
            // Each cell particle must end within 0.05 of its start; columns 2 to 4 hold x, y and z
            // after id and type.
            for (int i = 0; i < 14; i++)
                Assert.True((new Vector3D(last[i][2], last[i][3], last[i][4]) - start[i].R).norma() < 0.05);
            Assert.Equal(new[] { 15.0, 2, 56, 59 }, last[14].Take(4));
            // The impactor's z still equals −8.6 + 3·time, so it moved at constant speed for the
            // whole run.
            Assert.Equal(-8.6 + 3 * time, last[14][4], 6);
        }
    }
}
