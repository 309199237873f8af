/*
 * Shared delimiter strings: a bare comma, comma plus space, plus and minus separators wrapped in
 * underscores, and a spaced hyphen.
 */
namespace DALVINOR.MAP
{
    public static class ConstantDelimiters
    {
        public const string ShortGeneralDelimiter = ",";
        public const string LongGeneralDelimiter = ", ";
        public const string GeneralSeparator = "_+_";
        public const string GeneralMinusSeparator = "_-_";
        public const string SpaceMinusSpaceSeparator = " - ";
    }
}
