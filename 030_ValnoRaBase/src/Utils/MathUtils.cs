using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Utils
{
  public static class MathUtils
  {
    /// <summary>
    /// Calcola il massimo comune devisore di due numeri usando l'algoritmo Euclideano
    /// </summary>
    public static int GCD(int a, int b)
    {
      int remainder;

      // Euclid's algorithm: GCD(12, 18) goes (12,18) → (18,12) → (12,6) → (6,0) and returns 6.
      while (b > 0)
      {
        remainder = a % b;
        a = b;
        b = remainder;
      }

      return a;
    }

    /// <summary>
    /// Calcola il massimo comune divisore di un set di valori
    /// </summary>
    public static int GCD(int[] args)
    {
      // An empty array makes Aggregate throw InvalidOperationException.
      return args.Aggregate((gcd, arg) => GCD(gcd, arg));
    }

    /// <summary>
    /// Semplifica i valori di un array di numeri
    /// </summary>
    public static IList<int> Simplify(params int[] numbers)
    {
      // Simplify(4, 6, 8) has a GCD of 2 and returns 2, 3, 4. If every number is 0, the GCD is 0
      // and the division throws.
      int gcd = GCD(numbers);
      var res = new List<int>(numbers.Length);
      int simplified;
      foreach (var item in numbers)
      {
        simplified = item / gcd;
        res.Add(simplified);
      }

      return res;
    }

  }
}
