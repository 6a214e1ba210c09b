/*
 * Euclid's algorithm for greatest common divisors, used to divide a set of integers by their
 * shared factor.
 */
namespace ValnoRa.Base.Utils {
	using System.Collections.Generic;
	using System.Linq;

	public static class MathUtils {
		#region Public Methods and Operators

		public static int GCD(int a, int b) {
			// Example: GCD(12, 18) steps through 18,12, then 12,6, then 6,0 and returns 6.
			while (b > 0) {
				int rem = a % b;
				a = b;
				b = rem;
			}

			return a;
		}

		public static int GCD(int[] args) {
			return args.Aggregate((gcd, arg) => GCD(gcd, arg));
		}

		public static IList<int> Simplify(params int[] numbers) {
			// Example: Simplify(4, 6, 10) divides each value by 2, giving 2, 3, 5.
			int simplifier = GCD(numbers);

			var numbers2 = new List<int>(numbers.Length);
			foreach (int number in numbers) {
				int number2 = number / simplifier;
				numbers2.Add(number2);
			}

			return numbers2;
		}

		#endregion
	}
}
