namespace Ixnedex.IO.Ntcan {
    using System;

    /// <summary>
    ///     Utility class for general API concerns.
    /// </summary>
    internal static class CanUtil {
        /// <summary>
        ///     Builds a bitmask from the bit values defined in the specified enumeration.
        /// </summary>
        /// <typeparam name="TEnum">Enumeration specifying a bit layout. Must have <see cref="FlagsAttribute" />.</typeparam>
        /// <returns>A value of type <c>TEnum</c> composed from all bits in the range of the layout.</returns>
        internal static int ValueMask<TEnum>()
            where TEnum : struct, IConvertible {
            // Value types other than enums also satisfy the struct and IConvertible constraints,
            // so the enum check has to happen at run time.
            if(! typeof(TEnum).IsEnum) {
                throw new ArgumentException("Type argument must be Enum type");
            }
            if(! typeof(TEnum).IsDefined(typeof(FlagsAttribute), false)) {
                throw new ArgumentException("Enum must have FlagsAttribute");
            }

            var mask = 0;
            // Each value is unboxed to int, so this only works for enums whose underlying type is
            // int; an empty enum gives a mask of 0.
            foreach(int t in Enum.GetValues(typeof(TEnum))) {
                mask |= t;
            }
            return mask;
        }
    }
}
