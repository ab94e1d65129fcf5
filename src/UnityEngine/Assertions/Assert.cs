/*
 * Minimal assertion helpers: each method throws a plain Exception with the message "Assertion
 * failed" when its condition does not hold, and otherwise simply returns.
 */
using System;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool v)
		{
			if (!v)
				throw new Exception("Assertion failed");
		}

		public static void IsFalse(bool v)
		{
			if (v)
				throw new Exception("Assertion failed");
		}

		public static void IsNull(object o)
		{
			if (o != null)
				throw new Exception("Assertion failed");
		}

		public static void IsNotNull(object o)
		{
			if (o == null)
				throw new Exception("Assertion failed");
		}
	}
}
