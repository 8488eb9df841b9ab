/*
 * Update states; the only value defined is TestState.
 */
namespace BelleZo.Models
{
    public enum UpdateState
    {
        TestState
    }
}
