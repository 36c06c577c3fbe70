// Stand-in for UnityEngine.Assertions: Assert checks that throw an AssertionException when they fail (raiseExceptions,
// true here) or else log the failure as an error.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        string userMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            this.userMessage = userMessage;
        }

        public override string Message
        {
            get
            {
                string result = base.Message;
                if (userMessage != null) result = userMessage + "\n" + result;
                return result;
            }
        }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogError((userMessage != null ? userMessage + "\n" : "") + message);
        }

        static string Show(object value)
        {
            if (value == null) return "Null";
            Object o = value as Object;
            if (ReferenceEquals(o, null) == false && o == null) return "Null";
            return value.ToString();
        }

        /// <summary>
        /// Unlike Unity, whose Assert methods carry Conditional("UNITY_ASSERTIONS") and are dropped
        /// from builds without that define, every check in this stub runs in all builds.
        /// </summary>
        public static void IsTrue(bool condition) { IsTrue(condition, null); }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Fail("Assertion failure. Value was False\nExpected: True", message);
        }

        public static void IsFalse(bool condition) { IsFalse(condition, null); }

        public static void IsFalse(bool condition, string message)
        {
            if (condition) Fail("Assertion failure. Value was True\nExpected: False", message);
        }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!Same(expected, actual))
                Fail("Assertion failure. Values are not equal.\nExpected: " + Show(expected) + " == " + Show(actual), message);
        }

        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (Same(expected, actual))
                Fail("Assertion failure. Values are equal.\nExpected: " + Show(expected) + " != " + Show(actual), message);
        }

        // UnityEngine.Objects compare with Unity's null rules (a destroyed object equals null).
        static bool Same<T>(T expected, T actual)
        {
            Object a = expected as Object;
            Object b = actual as Object;
            if (a as object != null || b as object != null || (expected == null && actual is Object) || (actual == null && expected is Object))
                return a == b;
            return EqualityComparer<T>.Default.Equals(expected, actual);
        }

        public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, 0.00001f, null); }
        public static void AreApproximatelyEqual(float expected, float actual, string message) { AreApproximatelyEqual(expected, actual, 0.00001f, message); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { AreApproximatelyEqual(expected, actual, tolerance, null); }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance)
                Fail("Assertion failure. Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotApproximatelyEqual(float expected, float actual) { AreNotApproximatelyEqual(expected, actual, 0.00001f, null); }
        public static void AreNotApproximatelyEqual(float expected, float actual, string message) { AreNotApproximatelyEqual(expected, actual, 0.00001f, message); }
        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance) { AreNotApproximatelyEqual(expected, actual, tolerance, null); }

        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) <= tolerance)
                Fail("Assertion failure. Values are too close.\nExpected: " + expected + " != " + actual, message);
        }

        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }

        public static void IsNull<T>(T value, string message) where T : class
        {
            Object o = value as Object;
            bool isNull = value == null || (o as object != null && o == null);
            if (!isNull) Fail("Assertion failure. Value was not Null\nExpected: Value was Null", message);
        }

        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }

        public static void IsNotNull<T>(T value, string message) where T : class
        {
            Object o = value as Object;
            bool isNull = value == null || (o as object != null && o == null);
            if (isNull) Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message);
        }
    }
}
