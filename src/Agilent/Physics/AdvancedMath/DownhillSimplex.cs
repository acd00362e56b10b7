using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.Physics.AdvancedMath
{
    /// <summary>
    /// Represents a non-linear optimization using the downhill simplex method of Nelder and Mead.
    /// </summary>
    public class DownhillSimplex
    {
        #region Inner classes and structures

        public class Simplex
        {
            private int m_NumSides = 0;
            private Point[] m_Points;
            /// <overloads>Constructs a new <see cref="Simplex"/> instance.</overloads>
            /// <summary>
            /// Creates a new <see cref="Simplex"/> instance from a collection of variables.
            /// </summary>
            /// <param name="pointsIn">A collection with the vertices in the simplex.</param>
            public Simplex(IEnumerable<Point> pointsIn) :
                this(pointsIn.ToArray())
            {
            }

            /// <summary>
            /// Creates a new <see cref="Simplex"/> instance from an array of vertices.
            /// </summary>
            /// <param name="pointsIn">The points comprising the vertices.</param>
            public Simplex(Point[] pointsIn)
            {
                m_Points = new Point[pointsIn.Length];
                m_NumSides = m_Points.Length;
                pointsIn.CopyTo(m_Points, 0);
            }

            public Simplex(Simplex currentSimplex, Point newPoint)
            {
                m_Points = new Point[currentSimplex.m_Points.Length];
                m_NumSides = currentSimplex.m_NumSides;
                currentSimplex.m_Points.CopyTo(m_Points, 0);
                // The source simplex must already be ordered, because the last slot is overwritten
                // on the assumption that it holds the worst vertex.
                m_Points[m_NumSides - 1] = newPoint;  // replaces the worst point.

                // Points are copied in (not referenced to allow caching to operate properly.)
            }

            /// <summary>
            /// Returns the best point in the simplex.
            /// </summary>
            /// <value>The first vertex of the simplex, which after ordering has the lowest Z value.</value>
            public Point BestPoint { get { return m_Points[0]; } }

            /// <summary>
            /// Returns the vertices in the simplex.
            /// </summary>
            /// <value>An array of points.</value>
            public Point[] Points { get { return m_Points; } }

            // Helper method to compute the Z values for each Point in the Simplex 
            public void CalcZs(MinimizationFunction f, Variable[] vars) 
            {
                for (int ii = 0; ii < m_NumSides; ii++)
                {
                    Point.CalcZ(ref m_Points[ii], f, vars);
                }
            }

            public void Order()
            {
                // Sorts ascending by Z so the best vertex comes first. A NaN Z compares as neither
                // smaller nor equal, so it would sort after any value, and the sort order would
                // then be unreliable.
                Array.Sort(m_Points, (a, b) => a.Z == b.Z ? 0 : (a.Z < b.Z ? -1 : +1));
            }

            public Point ReflectionPoint()
            {
                Point cog = CenterOfGravityPoint();
                // Mirrors the worst vertex through the centroid of the others: with centroid (1,1)
                // and worst vertex (3,1) the reflection is (-1,1). The worst vertex is the last
                // one only after Order has run.
                return cog + (cog - m_Points[m_NumSides - 1]);
            }

            public Point ExpandedPoint()
            {
                Point cog = CenterOfGravityPoint();
                // Goes twice as far as the reflection from the centroid: centroid (1,1) and worst
                // (3,1) give (-3,1).
                return cog + 2 * (cog - m_Points[m_NumSides - 1]);
            }

            public Point ContractedPoint()
            {
                Point cog = CenterOfGravityPoint();
                // The step is half the centroid-to-worst vector, towards the worst vertex:
                // centroid (1,1) and worst (3,1) give (2,1). The trial point therefore lies
                // between the centroid and the worst vertex.
                return cog + 0.5 * (m_Points[m_NumSides - 1] - cog);
            }

            public Point CenterOfGravityPoint()
            {
                Point cog = m_Points[0];
                // Sums every vertex except the last, which after ordering is the worst, so the
                // worst point never pulls the centroid towards itself. Needs at least two
                // vertices, or the divisor below is zero.
                for (int i = 1; i <= m_NumSides - 2; i++)
                {
                    cog = cog + m_Points[i];
                }
                // Divides by the number of vertices summed: three vertices (1,0), (0,1) and a
                // worst one give a centroid of (0.5,0.5).
                return (1.0 / (m_NumSides - 1)) * cog;
            }

            public Simplex ShrinkSimplex()
            {
                Point[] shrunkPoints = new Point[m_NumSides];
                shrunkPoints[0] = m_Points[0];
                for (int i = 1; i < m_NumSides; i++)
                {
                    // Moves each vertex halfway towards the best vertex: with best (0,0), the
                    // vertex (2,4) becomes (1,2). The best vertex itself is kept unchanged.
                    shrunkPoints[i] = m_Points[0] + 0.5 * (m_Points[i] - m_Points[0]);
                }
                // The new points have Z set to NaN, so all vertices except the best are evaluated
                // again on the next step.
                return new Simplex(shrunkPoints);
            }

            public Simplex NextDownhillSimplex(MinimizationFunction f, Variable[] vars = null)
            {
                // Z values are computed before ordering because Order sorts on them. CalcZ skips
                // any vertex whose Z is already set, so points kept from the previous step are not
                // evaluated again.
                CalcZs(f, vars);
                // Every step below assumes index 0 is the best vertex and the last index is the
                // worst, so ordering must come before any trial point is built.
                Order();

                // Get the reflected point and compute it's function value 
                Point reflect = ReflectionPoint();
                // A reflection that falls outside any variable's limits gets Z of positive
                // infinity. It then fails every comparison below, so the search contracts instead
                // of stepping out of bounds.
                Point.CalcZ(ref reflect, f, vars);

                // If the reflected value is better than the second worst point, but also not better than
                // the best current point, replace the worst point with the reflected point
                if ((reflect.Z < m_Points[m_NumSides - 2].Z) &&
                    (reflect.Z >= m_Points[0].Z))
                    return new Simplex(this, reflect);

                // Only a reflection better than the current best is worth trying to stretch
                // further. A reflection that is equal to or worse than the second-worst vertex
                // falls through to contraction.
                if (reflect.Z < m_Points[0].Z)
                {
                    // Reflected point is better than our best point
                    // Lets check and see if we can do better 

                    Point expand = ExpandedPoint();
                    Point.CalcZ(ref expand, f, vars);

                    // On a tie the reflection is kept, because the expanded point must be strictly
                    // lower to win.
                    if (expand.Z < reflect.Z)
                        return new Simplex(this, expand);
                    else
                        return new Simplex(this, reflect);
                }

                // Couldn't find a point that was better than the current worst point
                // The minimum is likely close, so lets contract it
                Point contract = ContractedPoint();
                Point.CalcZ(ref contract, f, vars);

                // Compared against the worst vertex, not the second worst, so any improvement over
                // the worst is accepted.
                if (contract.Z < m_Points[m_NumSides - 1].Z)
                    return new Simplex(this, contract);

                // Couldn't find a better point by contracting, so shrink the whole Simplex about the best point
                return ShrinkSimplex();
            }

            public bool IsConverged()
            {
                // Absolute distance in the units of the variables, so the tolerance does not scale
                // with the size of the coordinates.
                double CONVERGENCE = 1.0e-07;
                double distance;

                for (int i = 1; i < m_NumSides; i++)
                {
                    // Only distances from the best vertex are checked, and Z values are ignored. A
                    // simplex that has collapsed in space counts as converged even where the
                    // function is still steep.
                    distance = m_Points[0].DistanceFrom(m_Points[i]); // Compute the distance between the best point and all the others 
                    if (distance > CONVERGENCE)
                        return false; // Stop when the distance is within the specified convergence
                }
                // A simplex with a single vertex has no distances to check and is always
                // converged.
                return true;
            }

            public override string ToString()
            {
                return "[" + string.Join(",", m_Points) + "]";
            }
        }

        /// <summary>
        /// Represents a vertex in the simplex.
        /// </summary>
        /// <remarks>
        /// <para>A point wraps an array of coordinates with addition, subtraction and scaling operators defined,
        /// together with the function value computed at the point.</para>
        /// </remarks>
        public struct Point
        {
            private double[] m_Coordinates;
            private double zValue;

            /// <overloads>
            /// Constructs a new <see cref="Point"/> instance.
            /// </overloads>
            /// <summary>
            /// Creates a new instance of the <see cref="Point"/> structure.
            /// </summary>
            /// <param name="verticesIn">Collection of vertices.</param>
            public Point(IEnumerable<double> verticesIn) :
                this(verticesIn.ToArray())
            {
            }

            /// <summary>
            /// Creates a new instance of the <see cref="Point"/> structure.
            /// </summary>
            /// <param name="verticesIn">An array with the coordinates of the point.</param>
            public Point(double[] verticesIn)
            {
                // Copies the coordinates so that later changes to the caller's array do not move
                // the point. Copies of the struct still share this array, so writing through the
                // indexer affects all of them.
                m_Coordinates = new double[verticesIn.Length];
                verticesIn.CopyTo(m_Coordinates, 0);
                zValue = double.NaN;
            }

            /// <summary>
            /// Gets or sets the vertex at the specified index.
            /// </summary>
            /// <value>The value at the specified index.</value>
            /// <remarks>
            /// <para>Following standard .NET conventions, points are indexed from index 0 to index <b>N</b> - 1, where
            /// <b>N</b> is the dimensionality of the point.
            /// </para>
            /// </remarks>
            public double this[int i]
            {
                get { return m_Coordinates[i]; }
                set { m_Coordinates[i] = value; }
            }

            public int Length
            {
                get
                {
                    // A default-constructed Point has no array, and this guard gives it a length
                    // of zero instead of throwing.
                    if (m_Coordinates == null)
                        return 0;
                    else
                        return m_Coordinates.Length;
                }
            }

            /// <summary>
            /// Gets or sets the function value at this point.
            /// </summary>
            /// <value>The Z value of this point.</value>
            /// <remarks>This value is unassigned when the point is created, and usually does not need
            /// to be set explicitly.</remarks>
            public double Z
            {
                get { return zValue; }
                set { zValue = value; }
            }

            /// <summary>
            /// Gets a collection containing the values of the point.
            /// </summary>
            /// <value>An <see cref="IEnumerable{T}"/> containing the of coordinates in this point.</value>
            /// <remarks>Note that this property returns an enumeration, not the actual array of
            /// values.</remarks>
            public IEnumerable<double> Values
            {
                get
                {
                    // Iterates over a default-constructed Point's null array, which throws when
                    // enumeration starts.
                    foreach (double val in m_Coordinates)
                        yield return val;
                }
            }

            /// <summary>
            /// Evaluates only when Z is still NaN, which makes repeated calls on already-scored
            /// vertices cheap. A function that itself returns NaN will therefore be called again
            /// every time.
            /// </summary>
            public static void CalcZ(ref Point p, MinimizationFunction f, Variable[] Vars = null)
            {
                if (double.IsNaN(p.zValue))
                {
                    // Limits are checked only when the variable count matches the point's
                    // dimension. Otherwise the function is called without any bounds check.
                    if (Vars != null && Vars.Length == p.Length)
                    {
                        for (int i = 0; i < Vars.Length; i++)
                        {
                            if (!Vars[i].IsValid(p[i]))
                            {
                                // Infinity marks a point that is out of range without calling the
                                // function, and it makes that point rank worst when sorted.
                                p.Z = double.PositiveInfinity;
                                return;
                            }
                        }

                        p.zValue = f(p);
                        return;
                    }
                    p.zValue = f(p);
                }
            }

            /// <summary>
            /// The addition operator.
            /// </summary>
            /// <param name="p1">The first point.</param>
            /// <param name="p2">The second point.</param>
            /// <returns>The sum of the two points.</returns>
            public static Point operator +(Point p1, Point p2)
            {
                if (p1.Length != p2.Length)
                {
                    throw new ArgumentException("Vertex size mismatch");
                }

                // The results are built through the array constructor, so every point produced by
                // arithmetic starts with Z set to NaN and must be evaluated again.
                double[] retArray = new double[p1.Length];
                for (int ii = 0; ii < p1.m_Coordinates.Length; ii++)
                    retArray[ii] = p1[ii] + p2[ii];
                return new Point(retArray);
            }

            public static Point operator -(Point p1, Point p2)
            {
                if (p1.Length != p2.Length)
                {
                    throw new ArgumentException("Vertex size mismatch");
                }

                double[] retArray = new double[p1.Length];
                for (int ii = 0; ii < p1.m_Coordinates.Length; ii++)
                    retArray[ii] = p1[ii] - p2[ii];
                return new Point(retArray);
            }

            public double DistanceFrom(Point otherPoint)
            {
                if (this.Length != otherPoint.Length)
                {
                    throw new ArgumentException("Vertex size mismatch");
                }

                // Pythagorean theorem
                double xSqrd = 0.0;
                for (int ii = 0; ii < this.Length; ii++)
                {
                    double diff = m_Coordinates[ii] - otherPoint[ii];
                    xSqrd += diff * diff;
                }

                return Math.Sqrt(xSqrd);
            }

            public static Point operator *(double scale, Point p) 
            {
                double[] resultArray = new double[p.Length];
                // Scaling uses Length, so a default Point scales to an empty point rather than
                // throwing.
                for (int ii = 0; ii < p.Length; ii++)
                    resultArray[ii] = scale * p[ii];
                return new Point(resultArray);
            }

            public override string ToString()
            {
                return "(" + string.Join(",", m_Coordinates) + "=" + zValue.ToString() + ")";
            }
        }

        public struct Variable
        {
            public double StartValue { get; set; }
            public double FirstStep { get; set; }
            public double LowerLimit { get; set; }
            public double UpperLimit { get; set; }

            public Variable(double start, double step, double lower = double.NegativeInfinity, double upper = double.PositiveInfinity)
                : this()
            {
                StartValue = start;
                FirstStep = step;
                LowerLimit = lower;
                UpperLimit = upper;
            }

            public bool IsValid(double testValue)
            {
                // Both limits are inclusive. A NaN test value fails both comparisons and is
                // treated as out of range.
                if (testValue <= UpperLimit && testValue >= LowerLimit) return true;
                return false;
            }
        }

        public delegate bool ConvergenceHandler(Simplex sim);
        public delegate double FunctionWith2Arguments(double a, double b);
        public delegate double FunctionWith3Arguments(double a, double b, double c);
        public delegate double FunctionWith4Arguments(double a, double b, double c, double d);
        public delegate double FunctionWith5Arguments(double a, double b, double c, double d, double e);
        public delegate double FunctionWith6Arguments(double a, double b, double c, double d, double e, double f);

        /// <summary>
        /// Represents a method that is minimized during a downhill simplex optimization.
        /// </summary>
        public delegate double MinimizationFunction(Point p);

        #endregion

        public static Point FindMinimum(FunctionWith2Arguments functionToMinimize, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), initialA, characteristicLengthA, initialB, characteristicLengthB);
        }

        public static Point FindMinimum(FunctionWith2Arguments functionToMinimize, ConvergenceHandler convergenceHandler, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB)
        {
            // Both variables are left without bounds, so no point is ever rejected for its range.
            Variable[] variables =
            {
                new Variable(initialA, characteristicLengthA, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialB, characteristicLengthB, double.NegativeInfinity, double.PositiveInfinity)
            };

            // Maps the point's coordinates in order onto the function's arguments, so p[0] is the
            // first variable.
            return FindMinimum(p => functionToMinimize(p[0], p[1]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith3Arguments functionToMinimize, ConvergenceHandler convergenceHandler, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC)
        {
            Variable[] variables =
            {
                new Variable(initialA, characteristicLengthA, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialB, characteristicLengthB, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialC, characteristicLengthC, double.NegativeInfinity, double.PositiveInfinity)
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith3Arguments functionToMinimize, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), initialA, characteristicLengthA, initialB, characteristicLengthB, initialC, characteristicLengthC);
        }

        public static Point FindMinimum(FunctionWith4Arguments functionToMinimize, ConvergenceHandler convergenceHandler, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD)
        {
            Variable[] variables =
            {
                new Variable(initialA, characteristicLengthA, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialB, characteristicLengthB, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialC, characteristicLengthC, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialD, characteristicLengthD, double.NegativeInfinity, double.PositiveInfinity)
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith4Arguments functionToMinimize, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), initialA, characteristicLengthA, initialB, characteristicLengthB, initialC, characteristicLengthC, initialD, characteristicLengthD);
        }

        public static Point FindMinimum(FunctionWith5Arguments functionToMinimize, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD, double initialE, double characteristicLengthE)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), initialA, characteristicLengthA, initialB, characteristicLengthB, initialC, characteristicLengthC, initialD, characteristicLengthD, initialE, characteristicLengthE);
        }

        public static Point FindMinimum(FunctionWith5Arguments functionToMinimize, ConvergenceHandler convergenceHandler, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD, double initialE, double characteristicLengthE)
        {
            Variable[] variables =
            {
                new Variable(initialA, characteristicLengthA, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialB, characteristicLengthB, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialC, characteristicLengthC, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialD, characteristicLengthD, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialE, characteristicLengthE, double.NegativeInfinity, double.PositiveInfinity)
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3], p[4]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith6Arguments functionToMinimize, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD, double initialE, double characteristicLengthE, double initialF, double characteristicLengthF)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), initialA, characteristicLengthA, initialB, characteristicLengthB, initialC, characteristicLengthC, initialD, characteristicLengthD, initialE, characteristicLengthE, initialF, characteristicLengthF);
        }

        public static Point FindMinimum(FunctionWith6Arguments functionToMinimize, ConvergenceHandler convergenceHandler, double initialA, double characteristicLengthA, double initialB, double characteristicLengthB, double initialC, double characteristicLengthC, double initialD, double characteristicLengthD, double initialE, double characteristicLengthE, double initialF, double characteristicLengthF)
        {
            Variable[] variables =
            {
                new Variable(initialA, characteristicLengthA, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialB, characteristicLengthB, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialC, characteristicLengthC, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialD, characteristicLengthD, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialE, characteristicLengthE, double.NegativeInfinity, double.PositiveInfinity),
                new Variable(initialF, characteristicLengthF, double.NegativeInfinity, double.PositiveInfinity)
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3], p[4], p[5]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith2Arguments functionToMinimize, Variable varA, Variable varB)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), varA, varB);
        }

        public static Point FindMinimum(FunctionWith2Arguments functionToMinimize, ConvergenceHandler convergenceHandler, Variable varA, Variable varB)
        {
            Variable[] variables =
            {
                varA,
                varB
            };

            return FindMinimum(p => functionToMinimize(p[0], p[1]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith3Arguments functionToMinimize, Variable varA, Variable varB, Variable varC)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), varA, varB, varC);
        }

        public static Point FindMinimum(FunctionWith3Arguments functionToMinimize, ConvergenceHandler convergenceHandler, Variable varA, Variable varB, Variable varC)
        {
            Variable[] variables =
            {
                varA,
                varB,
                varC
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith4Arguments functionToMinimize, Variable varA, Variable varB, Variable varC, Variable varD)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), varA, varB, varC, varD);
        }

        public static Point FindMinimum(FunctionWith4Arguments functionToMinimize, ConvergenceHandler convergenceHandler, Variable varA, Variable varB, Variable varC, Variable varD)
        {
            Variable[] variables =
            {
                varA,
                varB,
                varC,
                varD
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith5Arguments functionToMinimize, Variable varA, Variable varB, Variable varC, Variable varD, Variable varE)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), varA, varB, varC, varD, varE);
        }

        public static Point FindMinimum(FunctionWith5Arguments functionToMinimize, ConvergenceHandler convergenceHandler, Variable varA, Variable varB, Variable varC, Variable varD, Variable varE)
        {
            Variable[] variables =
            {
                varA,
                varB,
                varC,
                varD,
                varE
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3], p[4]), convergenceHandler, variables);
        }

        public static Point FindMinimum(FunctionWith6Arguments functionToMinimize, Variable varA, Variable varB, Variable varC, Variable varD, Variable varE, Variable varF)
        {
            return FindMinimum(functionToMinimize, (Simplex s) => s.IsConverged(), varA, varB, varC, varD, varE, varF);
        }

        public static Point FindMinimum(FunctionWith6Arguments functionToMinimize, ConvergenceHandler convergenceHandler, Variable varA, Variable varB, Variable varC, Variable varD, Variable varE, Variable varF)
        {
            Variable[] variables =
            {
                varA,
                varB,
                varC,
                varD,
                varE,
                varF
            };
            return FindMinimum(p => functionToMinimize(p[0], p[1], p[2], p[3], p[4], p[5]), convergenceHandler, variables);
        }

        # region Find Minimum Methods

        /// <overloads>
        /// Finds the minimization point of a function.
        /// </overloads>
        /// <summary>
        /// Finds the minimum using the downhill simplex method.
        /// </summary>
        /// <param name="functionToMinimize">Function to minimize.</param>
        /// <param name="variables">The initial and step size variable definitions.</param>
        /// <returns>The vertex composing the minimum point.</returns>
        /// <remarks>
        /// <para>This overload of the <see cref="FindMinimum"/> method uses a default convergence criterion.
        /// </para>
        /// </remarks>
        public static Point FindMinimum(MinimizationFunction functionToMinimize, IEnumerable<Variable> variables)
        {
            return FindMinimum(functionToMinimize, sim => sim.IsConverged(), variables);
        }

        /// <summary>
        /// Finds the minimum using the downhill simplex method.
        /// </summary>
        /// <param name="functionToMinimize">Function to minimize.</param>
        /// <param name="convergenceHandler">A function determining when the optimization is to stop.</param>
        /// <param name="variables">The initial and step size variable definitions.</param>
        /// <returns>The vertex composing the minimum point.</returns>
        /// <remarks>
        /// <para>The <paramref name="convergenceHandler"/> parameter can be used to
        /// halt the iteration when a desired accuracy is reached. If the function return <b>true</b>,
        /// the iteration is stopped.
        /// </para>
        /// </remarks>
        public static Point FindMinimum(
            MinimizationFunction functionToMinimize,
            ConvergenceHandler convergenceHandler,
            IEnumerable<Variable> variables)
            {
            Variable[] variablesArray = variables.ToArray();

            int numVars = variablesArray.Length;

            // Create a collection of points for the simplex
            Point startPoint = new Point(variablesArray.Select(var => var.StartValue));
            // A simplex in n dimensions needs n+1 vertices: the start point plus one point for
            // each variable.
            var points = new List<Point>(numVars + 1);
            points.Add(startPoint); // Add the starting point
            
            // The remaining points are calculated per dimension
            for (int varIndex = 0; varIndex < numVars; varIndex++)
            {
                double[] coordinates = new double[numVars];
                for (int varCopyIndex = 0; varCopyIndex < numVars; varCopyIndex++)
                {
                    coordinates[varCopyIndex] = variablesArray[varCopyIndex].StartValue;
                    // Each extra vertex is the start point moved along a single axis by that
                    // variable's first step: start (1,2) with steps (0.5,0.1) gives (1.5,2) and
                    // (1,2.1). A step of zero makes two vertices coincide and flattens the
                    // simplex.
                    if (varIndex == varCopyIndex)
                        coordinates[varCopyIndex] = coordinates[varCopyIndex] + variablesArray[varCopyIndex].FirstStep;
                    // Else, just use the copied start value
                }
                points.Add(new Point(coordinates));
            }

            // Create the initial simplex, iterate, and then grab the best point
            Simplex simplex = new Simplex(points);

            // The loop has no iteration cap. It ends only when the convergence handler returns
            // true, and the handler is always consulted after at least one step.
            do
            {
                simplex = simplex.NextDownhillSimplex(functionToMinimize, variablesArray);
            } while (!convergenceHandler(simplex));

            // The last step may have put a better point in the last slot, or shrunk the simplex,
            // so the vertices are scored and sorted again before the best one is returned.
            simplex.CalcZs(functionToMinimize, variablesArray);
            simplex.Order();
            return simplex.BestPoint;
        }

        # endregion

        /// <summary>
        /// Calculates the total sum of squares of the values in the specified dataset.
        /// </summary>
        /// <param name="measValues">A collection of values.</param>
        /// <returns>The total sum of squares.</returns>
        /// <remarks>
        /// <para>The total sum of squares is the sum of the squared differences of each value
        /// from the average of all values in the collection.</para>
        /// </remarks>
        public static double CalculateTotalSumOfSquares(double[] measValues)
        {
            double total = 0;
            for (int ii = 0; ii < measValues.Length; ii++)
            {
                total += measValues[ii];
            }

            // An empty array gives 0/0, which is NaN. The sums below then stay at 0.0, so the
            // result is zero.
            double average = total / measValues.Length;
            double sumOfSquares = 0.0;
            for (int ii = 0; ii < measValues.Length; ii++)
            {
                // This is a two-pass method: the mean is found first, and only then are the
                // squared deviations added up. Example: for {1,2,3} the mean is 2 and the result
                // is 1+0+1 = 2.
                double diff = measValues[ii] - average;
                sumOfSquares += diff * diff;
            }

            return sumOfSquares;
        }

        public DownhillSimplex() { }
    }
}
