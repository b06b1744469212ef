/*
 * Immutable message carrying one integer Index, fixed when the signal is constructed.
 */
namespace DorleVan.Models.Signals
{
    public class JumpBackSignal
    {
        public JumpBackSignal(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
