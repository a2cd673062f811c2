using System;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The engineering functions' numbers under the names their files call: ParseBase and ToBase
    /// convert between a number and its digits in base 2, 8 or 16 (ten digits at most, negative
    /// numbers as ten-digit two's complements), and BesselIJ, BesselK and BesselY compute the
    /// Bessel functions of integer order. The members that read arguments are written with those
    /// functions.
    /// </summary>
    internal static partial class ArgumentReader
    {
        private const int MaxDigits = 10;

        /// <summary>
        /// Reads digits of the radix from the start of text and stops at the first other
        /// character; read tells how many were taken. Ten digits whose first one has the top bit
        /// set stand for a negative number, e.g. "1111111111" in base 2 is -1.
        /// </summary>
        public static long ParseBase(string text, int radix, out int read)
        {
            long value = 0;
            read = 0;
            while (read < text.Length)
            {
                int digit = DigitValue(text[read]);
                if (digit < 0 || digit >= radix)
                {
                    break;
                }
                value = value * radix + digit;
                read++;
            }
            long full = (long)Math.Pow(radix, MaxDigits);
            if (read == MaxDigits && value >= full / 2)
            {
                value -= full;
            }
            return value;
        }

        /// <summary>
        /// The digits of number in the radix, upper case, padded with zeros to places; a negative
        /// number gives its ten-digit two's complement, e.g. -1 in base 16 is "FFFFFFFFFF".
        /// </summary>
        public static string ToBase(long number, int radix, long places)
        {
            if (number < 0)
            {
                number += (long)Math.Pow(radix, MaxDigits);
            }
            StringBuilder digits = new StringBuilder();
            do
            {
                digits.Insert(0, "0123456789ABCDEF"[(int)(number % radix)]);
                number /= radix;
            }
            while (number > 0);
            while (digits.Length < places)
            {
                digits.Insert(0, '0');
            }
            return digits.ToString();
        }

        private static int DigitValue(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            return -1;
        }

        /// <summary>
        /// The modified Bessel function I_n(x) (modified) or the Bessel function J_n(x), from
        /// their power series (J by its asymptotic expansion beyond |x| = 25), e.g. J_2(1.9) =
        /// 0.3299 and I_1(1.5) = 0.9817.
        /// </summary>
        public static double BesselIJ(ref CalcError error, double x, int n, bool modified)
        {
            if (n < 0)
            {
                error = CalcError.Num;
                return 0d;
            }
            if (!modified && Math.Abs(x) > 25d)
            {
                return BesselJAsymptotic(n, x);
            }
            double half = x / 2d;
            double term = Math.Pow(half, n) / Factorial(n);
            double sum = term;
            double square = half * half;
            for (int k = 1; k < 500; k++)
            {
                term *= (modified ? square : -square) / (k * (double)(k + n));
                sum += term;
                if (Math.Abs(term) < 1e-17 * Math.Abs(sum))
                {
                    break;
                }
            }
            return sum;
        }

        /// <summary>
        /// J_n(x) for large |x| by its asymptotic expansion, where the power series loses its
        /// digits to cancellation.
        /// </summary>
        private static double BesselJAsymptotic(int n, double x)
        {
            double z = Math.Abs(x);
            double mu = 4d * n * n;
            double p = 1d;
            double q = 0d;
            double term = 1d;
            for (int k = 1; k < 30; k++)
            {
                term *= (mu - (2 * k - 1) * (2 * k - 1)) / (k * 8d * z);
                if (k % 2 == 1)
                {
                    q += (k % 4 == 1 ? 1d : -1d) * term;
                }
                else
                {
                    p += (k % 4 == 2 ? -1d : 1d) * term;
                }
                if (Math.Abs(term) < 1e-16)
                {
                    break;
                }
            }
            double phase = z - (n / 2d + 0.25) * Math.PI;
            double value = Math.Sqrt(2d / (Math.PI * z)) * (p * Math.Cos(phase) - q * Math.Sin(phase));
            return x < 0d && n % 2 == 1 ? -value : value;
        }

        /// <summary>
        /// The modified Bessel function of the second kind K_n(x), x &gt; 0: K_0 and K_1 from their
        /// series (small x) or continued fraction (large x), higher orders by the upward
        /// recurrence K_(k+1) = K_(k-1) + (2k/x) K_k.
        /// </summary>
        public static double BesselK(int n, double x)
        {
            double k0 = BesselK0(x);
            if (n == 0)
            {
                return k0;
            }
            double k1 = BesselK1(x);
            for (int k = 1; k < n; k++)
            {
                double next = k0 + 2d * k / x * k1;
                k0 = k1;
                k1 = next;
            }
            return k1;
        }

        /// <summary>
        /// The Bessel function of the second kind Y_n(x), x &gt; 0: Y_0 and Y_1 from their series
        /// (small x) or asymptotic expansion (large x), higher orders by the upward recurrence
        /// Y_(k+1) = (2k/x) Y_k - Y_(k-1).
        /// </summary>
        public static double BesselY(int n, double x)
        {
            double y0 = BesselY0(x);
            if (n == 0)
            {
                return y0;
            }
            double y1 = BesselY1(x);
            for (int k = 1; k < n; k++)
            {
                double next = 2d * k / x * y1 - y0;
                y0 = y1;
                y1 = next;
            }
            return y1;
        }

        private const double EulerGamma = 0.57721566490153286;

        private static double BesselY0(double x)
        {
            CalcError error = CalcError.None;
            if (x > 25d)
            {
                return BesselYAsymptotic(0, x);
            }
            // Y_0 = (2/π)(ln(x/2) + γ) J_0 - (2/π) Σ (-1)^k H_k (x²/4)^k / (k!)².
            double square = x * x / 4d;
            double term = 1d;
            double harmonic = 0d;
            double sum = 0d;
            for (int k = 1; k < 500; k++)
            {
                term *= -square / ((double)k * k);
                harmonic += 1d / k;
                double add = term * harmonic;
                sum += add;
                if (Math.Abs(add) < 1e-17 * Math.Max(1d, Math.Abs(sum)))
                {
                    break;
                }
            }
            return 2d / Math.PI * ((Math.Log(x / 2d) + EulerGamma) * BesselIJ(ref error, x, 0, false) - sum);
        }

        private static double BesselY1(double x)
        {
            CalcError error = CalcError.None;
            if (x > 25d)
            {
                return BesselYAsymptotic(1, x);
            }
            // Y_1 = (2/π) ln(x/2) J_1 - 2/(πx) - (1/π) Σ_(k≥0) (-1)^k (ψ(k+1) + ψ(k+2)) (x/2)^(2k+1) / (k!(k+1)!).
            double half = x / 2d;
            double term = half;
            double psiK1 = -EulerGamma;
            double psiK2 = 1d - EulerGamma;
            double sum = term * (psiK1 + psiK2);
            for (int k = 1; k < 500; k++)
            {
                term *= -half * half / ((double)k * (k + 1));
                psiK1 += 1d / k;
                psiK2 += 1d / (k + 1);
                double add = term * (psiK1 + psiK2);
                sum += add;
                if (Math.Abs(add) < 1e-17 * Math.Max(1d, Math.Abs(sum)))
                {
                    break;
                }
            }
            return 2d / Math.PI * Math.Log(half) * BesselIJ(ref error, x, 1, false) - 2d / (Math.PI * x) - sum / Math.PI;
        }

        private static double BesselYAsymptotic(int n, double x)
        {
            double mu = 4d * n * n;
            double p = 1d;
            double q = 0d;
            double term = 1d;
            for (int k = 1; k < 30; k++)
            {
                term *= (mu - (2 * k - 1) * (2 * k - 1)) / (k * 8d * x);
                if (k % 2 == 1)
                {
                    q += (k % 4 == 1 ? 1d : -1d) * term;
                }
                else
                {
                    p += (k % 4 == 2 ? -1d : 1d) * term;
                }
                if (Math.Abs(term) < 1e-16)
                {
                    break;
                }
            }
            double phase = x - (n / 2d + 0.25) * Math.PI;
            return Math.Sqrt(2d / (Math.PI * x)) * (p * Math.Sin(phase) + q * Math.Cos(phase));
        }

        private static double BesselK0(double x)
        {
            CalcError error = CalcError.None;
            if (x > 2d)
            {
                return BesselKLarge(0, x);
            }
            // K_0 = -(ln(x/2) + γ) I_0 + Σ H_k (x²/4)^k / (k!)².
            double square = x * x / 4d;
            double term = 1d;
            double harmonic = 0d;
            double sum = 0d;
            for (int k = 1; k < 500; k++)
            {
                term *= square / ((double)k * k);
                harmonic += 1d / k;
                double add = term * harmonic;
                sum += add;
                if (add < 1e-17 * sum)
                {
                    break;
                }
            }
            return -(Math.Log(x / 2d) + EulerGamma) * BesselIJ(ref error, x, 0, true) + sum;
        }

        private static double BesselK1(double x)
        {
            CalcError error = CalcError.None;
            if (x > 2d)
            {
                return BesselKLarge(1, x);
            }
            // K_1 = ln(x/2) I_1 + 1/x - (1/2) Σ_(k≥0) (ψ(k+1) + ψ(k+2)) (x/2)^(2k+1) / (k!(k+1)!).
            double half = x / 2d;
            double term = half;
            double psiK1 = -EulerGamma;
            double psiK2 = 1d - EulerGamma;
            double sum = term * (psiK1 + psiK2);
            for (int k = 1; k < 500; k++)
            {
                term *= half * half / ((double)k * (k + 1));
                psiK1 += 1d / k;
                psiK2 += 1d / (k + 1);
                double add = term * (psiK1 + psiK2);
                sum += add;
                if (Math.Abs(add) < 1e-17 * Math.Abs(sum))
                {
                    break;
                }
            }
            return Math.Log(half) * BesselIJ(ref error, x, 1, true) + 1d / x - sum / 2d;
        }

        /// <summary>
        /// K_0 or K_1 for x &gt; 2 by Steed's continued fraction with Temme's series for its
        /// normalization.
        /// </summary>
        private static double BesselKLarge(int n, double x)
        {
            double b = 2d * (1d + x);
            double d = 1d / b;
            double h = d;
            double delh = d;
            double q1 = 0d;
            double q2 = 1d;
            double a1 = 0.25;
            double q = a1;
            double c = a1;
            double a = -a1;
            double s = 1d + q * delh;
            for (int i = 1; i < 10000; i++)
            {
                a -= 2 * i;
                c = -a * c / (i + 1d);
                double qnew = (q1 - b * q2) / a;
                q1 = q2;
                q2 = qnew;
                q += c * qnew;
                b += 2d;
                d = 1d / (b + a * d);
                delh = (b * d - 1d) * delh;
                h += delh;
                double dels = q * delh;
                s += dels;
                if (Math.Abs(dels / s) < 1e-16)
                {
                    break;
                }
            }
            double k0 = Math.Sqrt(Math.PI / (2d * x)) * Math.Exp(-x) / s;
            if (n == 0)
            {
                return k0;
            }
            // K_1 = K_0 (x + 1/2 - a1 h) / x.
            return k0 * (x + 0.5 - a1 * h) / x;
        }

        private static double Factorial(int n)
        {
            double result = 1d;
            for (int i = 2; i <= n; i++)
            {
                result *= i;
            }
            return result;
        }
    }
}
