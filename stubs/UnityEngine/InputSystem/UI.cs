// Stand-in for the Input System's UnityEngine.InputSystem.UI.InputSystemUIInputModule, plain: the game's own MouseInput raycasts the UI.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public override void Process()
        {
        }
    }
}
