// Stand-in for the VB6 migration tool's runtime library, written from its callers in this project:
// StringBuilder6, the tool's stand-in for a VB6 String that is built up with `s = s & x`.
using System.Text;

namespace CodeArchitects.VB6Library
{
    // sb + text appends to sb in place and returns it, so `sb = sb + x` loops stay linear;
    // text + sb gives a new string and leaves sb as it was.
    public sealed class StringBuilder6
    {
        private readonly StringBuilder sb;

        private StringBuilder6(string value)
        {
            sb = new StringBuilder(value);
        }

        public static implicit operator StringBuilder6(string value) => new StringBuilder6(value);
        public static implicit operator string(StringBuilder6 value) => value?.ToString();

        public static StringBuilder6 operator +(StringBuilder6 left, string right)
        {
            if (left is null) return new StringBuilder6(right);
            left.sb.Append(right);
            return left;
        }

        public static string operator +(string left, StringBuilder6 right) => left + right?.ToString();

        public override string ToString() => sb.ToString();
    }
}
