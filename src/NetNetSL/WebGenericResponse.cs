/*
 * Holds a single boolean response status for web callers.
 */
namespace NetNetSL
{
    public class WebGenericResponse
    {
        public bool ResponseStatus { get; set; }
    }
}
