// Stand-in for Demigiant's DOTween (`DG.Tweening`): V_Door imports the namespace but calls nothing in it, so only the tween type stands here.
namespace DG.Tweening
{
    public class Tween
    {
    }
}
