namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// For triggers on Text.Length: true when the length exceeds the parameter, or exceeds 0
    /// when there is none. E.g. a 4-character PIN with "3" gives true.
    /// </summary>
    public class LengthTriggerConverter : IntGreaterThanTriggerConverter
    {
        public new static readonly LengthTriggerConverter Instance = new LengthTriggerConverter();
    }
}
