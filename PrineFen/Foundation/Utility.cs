/*
 * Small helpers: raising an event only when it has handlers, counting an enum's values, and
 * formatting an argument array for log messages.
 */
using System;
using System.Text;

namespace PrineFen.Foundation
{
    public static class Utility
    {
        // Raises the event if it has handlers.
        public static void FireEvent<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static int GetEnumLength(Type enumType)
        {
            return Enum.GetValues(enumType).Length;
        }

        // Describes call arguments for log messages: "(a, b, c)".
        public static string GetObjectArrayInfo(object[] args)
        {
            // Null and empty arrays both give "()".
            if (args == null || args.Length == 0)
            {
                return "()";
            }

            var text = new StringBuilder("(");
            for (int n = 0; n < args.Length; n++)
            {
                if (n > 0)
                {
                    text.Append(", ");
                }
                // Null entries print as the word null. For example, {1, null, "x"} gives "(1,
                // null, x)".
                text.Append(args[n] == null ? "null" : args[n].ToString());
            }
            return text.Append(')').ToString();
        }
    }
}
