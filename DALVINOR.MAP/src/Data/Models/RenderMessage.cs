/*
 * Pairs a command string with an optional untyped parameter.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class RenderMessage
    {
        public string? Command { get; set; }

        public object? Param { get; set; }
    }
}
