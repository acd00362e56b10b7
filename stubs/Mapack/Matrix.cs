// Stand-in for the outside Mapack matrix library, which no registry serves: only the members that
// PolynomialFit calls, with the arithmetic handed on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace Mapack
{
    public class Matrix
    {
        private readonly Matrix<double> m_Values;

        public Matrix(int rows, int columns)
            : this(Matrix<double>.Build.Dense(rows, columns))
        {
        }

        private Matrix(Matrix<double> values)
        {
            m_Values = values;
        }

        public double this[int row, int column]
        {
            get { return m_Values[row, column]; }
            set { m_Values[row, column] = value; }
        }

        /// <summary>
        /// The inverse of a square matrix; for any other, the least-squares (pseudo) inverse, so
        /// that Inverse * y is the least-squares solution of this * x = y.
        /// </summary>
        public Matrix Inverse
        {
            get
            {
                return new Matrix(m_Values.RowCount == m_Values.ColumnCount ? m_Values.Inverse() : m_Values.PseudoInverse());
            }
        }

        /// <summary>
        /// Solves this * x = rightHandSide; throws when the matrix is singular.
        /// </summary>
        public Matrix Solve(Matrix rightHandSide)
        {
            Matrix<double> result = m_Values.Solve(rightHandSide.m_Values);
            foreach (double value in result.Enumerate())
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    throw new InvalidOperationException("Matrix is singular.");
                }
            }
            return new Matrix(result);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return new Matrix(left.m_Values * right.m_Values);
        }
    }
}
