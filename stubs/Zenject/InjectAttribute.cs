// Stand-in for Zenject: the files import the namespace but inject nothing, so only the [Inject] attribute stands here.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
    }
}
