// Stand-in for the Spine runtime's `Spine` namespace: the tutorial files import it but call nothing in it, so only the skeleton type stands here.
namespace Spine
{
    public class Skeleton
    {
    }
}
