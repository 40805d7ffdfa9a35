/*
 * Holds one dispenser number read from a Dispenser element's text.
 */
namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    public class DispenserParameters
    {
        public uint Dispenser { get; set; }
    }
}
