/*
 * Guard helpers that return true when a condition holds and otherwise throw, either a plain
 * Exception or a caller-chosen exception type, carrying a message. The null, emptiness and
 * equality checks all reduce to IsTrue, so they share its message rules: a composite format filled
 * from arguments, else the text as given, else a fixed fallback text.
 */
namespace Zalvalin.Basics
{
    #region using directives

    using System;

    #endregion

    public static class Ensure
    {
        public static Boolean IsTrue(Boolean condition, string errorMessage = null)
        {
            if (condition) return true;
            // Passing null as the params array keeps errorMessage out of String.Format, so braces
            // in it stay literal.
            return IsTrue(condition, errorMessage, null); 
        }

        public static Boolean IsTrue(Boolean condition, string format, params object[] args)
        {
            if (condition) return true;

            string message = format;
            // Formatting needs both a format and arguments, e.g. IsTrue(false, "id {0}", 5) throws
            // with the message "id 5".
            if (format != null && args != null) message = String.Format(format, args);
            if (message == null) message = "condition does not match";

            throw new Exception(message);
        }

        public static Boolean IsTrue<T>(Boolean condition, string format, params object[] args) where T : Exception, new()
        {
            if (condition) return true;

            string message = format;
            if (format != null && args != null) message = String.Format(format, args);
            if (message == null) message = "condition does not match";

            // Activator picks T's constructor that takes the message string at runtime.
            T t = (T)Activator.CreateInstance(typeof(T), message);
            throw t;
        }

        public static Boolean IsFalse<T>(Boolean condition, string format, params object[] args) where T : Exception, new()
        {
            // Negates the condition, so false passes and true throws T.
            return IsTrue<T>(!condition, format, args);
        }

        public static Boolean IsFalse(Boolean condition, string errorMessage = null)
        {
            if (!condition) return true;
            if (errorMessage == null) errorMessage = "condition does not match";
            throw new Exception(errorMessage);
        }
        public static Boolean IsNotNull(Object objectOfInterest, string errorMessage = null)
        {
            return IsTrue(objectOfInterest != null, errorMessage);
        }

        public static Boolean IsNotNull(Object objectOfInterest, string format, params object[] prms)
        {
            return IsTrue(objectOfInterest != null, format, prms);
        }

        public static Boolean IsNull(Object objectOfInterest, string format = null)
        {
            return IsTrue(objectOfInterest == null, format);
        }

        public static Boolean IsNotEmpty(string objectOfInterest, string format, params object[] args)
        {
            return IsTrue(!String.IsNullOrEmpty(objectOfInterest), format, args);
        }

        public static Boolean AreEqual(object object1, object object2, string errorMessage = null)
        {
            if (object1 == null && object2 == null) return true;
            // Reached only when at least one side is non-null, so exactly one null throws here and
            // the Equals call below never sees a null object1.
            IsTrue(object1 != null && object2 != null, errorMessage);
            return IsTrue(object1.Equals(object2), errorMessage);
        }
    }
}
