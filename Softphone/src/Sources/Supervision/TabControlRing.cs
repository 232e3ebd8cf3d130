/*
 * Tab type with no members of its own; TabControlWait supplies all its behaviour.
 */
namespace softphone.Sources.Supervision
{
    public class TabControlRing : TabControlWait
    {
    }
}
