/*
 * Fits a least-squares polynomial of degree poly_n to n points and reports how well it fits.
 * Polynomial forms the normal equations from power sums of x and of y·x, hands the square system
 * to GaussSolve, and then computes R² from the fitted values. GaussSolve uses Gaussian elimination
 * with partial pivoting on a row-major flat matrix, followed by back substitution.
 */
using System;

namespace torsaTix.Core {
    public class Polyfit {
        /// <summary>
        /// Returns poly_n+2 values: result[k] is the coefficient of x^k for k = 0..poly_n, and
        /// result[poly_n+1] is R². The buffer sizes require poly_n ≤ n, and x and y must each hold
        /// at least n values. Example: points (0,1), (1,3), (2,5) with poly_n = 1 give [1, 2, 1],
        /// that is y = 1 + 2x with R² = 1.
        /// </summary>
        public double[] Polynomial(int n, double[] x, double[] y, int poly_n) {
            // One slot larger than the coefficient count, so GaussSolve can fill the coefficients
            // and R² can go in the last slot.
            double[] result = new double[poly_n + 2];

            int i, j;
            double[] t = new double[n];
            double[] b = new double[n];
            double[] s = new double[(2 * n) + 1];
            double[] p = new double[n + 1];
            double[] a = new double[((n + 1) * (n + 1)) + 32];

            // t holds each x_j raised to the current power, starting at x^0 = 1; b does the same
            // for y_j·x_j^i.
            for (i = 0; i < n; i++) {
                t[i] = 1;
                b[i] = y[i];
            }

            // s[i] = Σ x_j^i for i = 0..2·poly_n; for the example points this gives s = [3, 3, 5].
            for (i = 0; i < (2 * poly_n) + 1; i++) {
                s[i] = 0;
                for (j = 0; j < n; j++) {
                    s[i] = s[i] + t[j];
                    t[j] = t[j] * x[j];
                }
            }

            // p[i] = Σ y_j·x_j^i, the right-hand side; for the example points p = [9, 13].
            for (i = 0; i < poly_n + 1; i++) {
                p[i] = 0;
                for (j = 0; j < n; j++) {
                    p[i] = p[i] + b[j];
                    b[j] = b[j] * x[j];
                }
            }

            // Builds the normal matrix a[i][j] = s[i+j] in row-major order with width poly_n+1;
            // the example gives [[3, 3], [3, 5]].
            for (i = 0; i < poly_n + 1; i++) {
                for (j = 0; j < poly_n + 1; j++) {
                    a[(i * (poly_n + 1)) + j] = s[i + j];
                }
            }


            // GaussSolve changes a and p in place and writes the coefficients into the result
            // array it returns.
            result = this.GaussSolve(poly_n + 1, a, result, p);

            double y_avg = 0;
            for (i = 0; i < n; i++)
                y_avg = y_avg + y[i];
            y_avg = y_avg / n;

            // num is the sum of squared deviations of the fitted values from the mean of y.
            double num = 0.0;
            for (i = 0; i < n; i++) {
                double y_val = 0.0;
                for (j = poly_n; j >= 0; j--)
                    y_val = y_val + (result[j] * Math.Pow(x[i], j));

                num = num + ((y_val - y_avg) * (y_val - y_avg));
            }

            double den = 0.0;
            for (i = 0; i < n; i++) {
                den = den + ((y[i] - y_avg) * (y[i] - y_avg));
            }

            // If every y is equal, den is zero and double division yields NaN or infinity instead
            // of throwing.
            double r2 = num / den;
            result[poly_n + 1] = r2;

            return result;
        }



        /// <summary>
        /// Solves A·x = b for an n×n row-major A. Both A and b are overwritten, and the solution is
        /// written into x and returned.
        /// </summary>
        private double[] GaussSolve(int n, double[] A, double[] x, double[] b) {
            int i, j;

            // Partial pivoting brings the row with the largest absolute value in column j to the
            // diagonal, which keeps the divisor as large as possible.
            for (j = 0; j < n - 1; j++) {
                int max;
                double eTmp;
                double fMax = Math.Abs(A[(j * n) + j]);
                max = j;
                for (i = j + 1; i < n; i++) {
                    if (fMax < Math.Abs(A[(i * n) + j])) {
                        fMax = Math.Abs(A[(i * n) + j]);
                        max = i;
                    }
                }

                if (max != j) {
                    for (i = 0; i < n; i++) {
                        eTmp = A[(j * n) + i];
                        A[(j * n) + i] = A[(max * n) + i];
                        A[(max * n) + i] = eTmp;
                    }
                }

                // Runs even when max == j, where swapping b[j] with itself has no effect.
                eTmp = b[j];
                b[j] = b[max];
                b[max] = eTmp;

                // Only columns after j are updated. Entries below the diagonal stay stale, but
                // back substitution never reads them, and A[i][j] must stay intact because b[i] is
                // updated after the inner loop.
                for (i = j + 1; i < n; i++) {
                    for (int k = j + 1; k < n; k++)
                        A[(i * n) + k] = A[(i * n) + k] - ((A[(i * n) + j] * A[(j * n) + k]) / (A[(j * n) + j]));
                    b[i] = b[i] - ((A[(i * n) + j] * b[j]) / (A[(j * n) + j]));
                }
            }

            // Back substitution from the last row upward; a zero pivot divides by zero and
            // produces infinity or NaN.
            for (i = n - 1; i >= 0; i--) {
                int k = i + 1;
                x[i] = b[i];
                for (; k < n; k++) {
                    x[i] = x[i] - (A[(i * n) + k] * x[k]);
                }

                x[i] = x[i] / (A[(i * n) + i]);
            }

            return x;
        }
    }
}
